// Sky Tonight: draws tonight's sky, the bright stars above the horizon, as a dome seen from below.

// The brightest stars: right ascension (hours), declination (degrees), visual magnitude.
const STARS = [
  [6.752, -16.716, -1.46], [6.399, -52.696, -0.74], [14.660, -60.834, -0.27], [14.261, 19.182, -0.05], // Sirius, Canopus, Rigil Kentaurus, Arcturus
  [18.616, 38.784, 0.03], [5.278, 45.998, 0.08], [5.242, -8.202, 0.13], [7.655, 5.225, 0.34],           // Vega, Capella, Rigel, Procyon
  [1.629, -57.237, 0.46], [5.919, 7.407, 0.50], [14.064, -60.373, 0.61], [19.846, 8.868, 0.77],         // Achernar, Betelgeuse, Hadar, Altair
  [12.443, -63.099, 0.77], [4.599, 16.509, 0.85], [16.490, -26.432, 0.96], [13.420, -11.161, 0.97],     // Acrux, Aldebaran, Antares, Spica
  [7.755, 28.026, 1.14], [22.961, -29.622, 1.16], [20.690, 45.280, 1.25], [12.795, -59.689, 1.25],      // Pollux, Fomalhaut, Deneb, Mimosa
  [10.140, 11.967, 1.35], [6.977, -28.972, 1.50], [7.577, 31.888, 1.58], [12.519, -57.113, 1.63],       // Regulus, Adhara, Castor, Gacrux
  [17.560, -37.104, 1.62], [5.419, 6.350, 1.64], [5.438, 28.608, 1.65], [9.220, -69.717, 1.68],         // Shaula, Bellatrix, Elnath, Miaplacidus
  [5.604, -1.202, 1.69], [22.137, -46.961, 1.74], [5.679, -1.943, 1.77], [12.900, 55.960, 1.77],        // Alnilam, Alnair, Alnitak, Alioth
  [11.062, 61.751, 1.79], [3.405, 49.861, 1.79], [7.140, -26.393, 1.84], [18.403, -34.385, 1.85],       // Dubhe, Mirfak, Wezen, Kaus Australis
  [8.375, -59.510, 1.86], [13.792, 49.313, 1.86], [17.622, -42.998, 1.87], [5.992, 44.947, 1.90],       // Avior, Alkaid, Sargas, Menkalinan
  [6.629, 16.399, 1.93], [2.530, 89.264, 1.98], [9.460, -8.659, 1.98], [2.120, 23.463, 2.00]            // Alhena, Polaris, Alphard, Hamal
];
const RAD = Math.PI / 180;

// Altitude and azimuth (degrees, azimuth from north through east) of a star at a place and time.
function position(ra, dec, lat, lon, date) {
  const days = date.getTime() / 86400000 + 2440587.5 - 2451545.0;   // since J2000.0
  const gmst = 18.697374558 + 24.06570982441908 * days;              // hours
  const hourAngle = ((gmst + lon / 15 - ra) * 15) * RAD;
  const d = dec * RAD, l = lat * RAD;
  const alt = Math.asin(Math.sin(l) * Math.sin(d) + Math.cos(l) * Math.cos(d) * Math.cos(hourAngle));
  const az = Math.atan2(-Math.cos(d) * Math.sin(hourAngle), Math.sin(d) * Math.cos(l) - Math.cos(d) * Math.sin(l) * Math.cos(hourAngle));
  return { alt: alt / RAD, az: (az / RAD + 360) % 360 };
}

function place() {
  return { lat: Number(localStorage.getItem('lat') ?? 51.48), lon: Number(localStorage.getItem('lon') ?? 0) };
}

// Zenith at the centre, horizon at the edge, north up, east on the left.
function draw(canvas, trial) {
  const w = canvas.width = canvas.clientWidth * devicePixelRatio, h = canvas.height = canvas.clientHeight * devicePixelRatio;
  const g = canvas.getContext('2d'), radius = Math.min(w, h) / 2 * 0.92, cx = w / 2, cy = h / 2, unit = radius / 300;
  const { lat, lon } = place(), now = new Date();
  g.strokeStyle = '#1c2440';
  g.beginPath(); g.arc(cx, cy, radius, 0, 2 * Math.PI); g.stroke();
  g.fillStyle = '#fff';
  for (const [ra, dec, mag] of STARS) {
    const p = position(ra, dec, lat, lon, now);
    if (p.alt < 0) continue;
    const r = radius * (90 - p.alt) / 90;
    g.beginPath();
    g.arc(cx - r * Math.sin(p.az * RAD), cy - r * Math.cos(p.az * RAD), Math.max(0.7, 3.2 - 0.8 * mag) * unit, 0, 2 * Math.PI);
    g.fill();
  }
  if (trial) {
    g.fillStyle = '#8a8fa0'; g.font = `${11 * unit}px sans-serif`; g.textAlign = 'right'; g.textBaseline = 'bottom';
    g.fillText('Sky Tonight – trial version', w - 8 * unit, h - 8 * unit);
  }
}

function start() {
  const params = new URLSearchParams(location.search), trial = params.get('trial') === '1';
  const canvas = document.getElementById('sky'), redraw = () => draw(canvas, trial);
  document.body.className = params.get('mode') === 'settings' ? 'settings' : 'display';
  redraw();
  setInterval(redraw, 5000);
  addEventListener('resize', redraw);

  if (document.body.className === 'display') {
    const exit = () => { if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage('exit'); };
    let first = null;
    addEventListener('keydown', exit);
    addEventListener('mousedown', exit);
    addEventListener('mousemove', e => {
      if (!first) first = [e.screenX, e.screenY];
      else if (Math.abs(e.screenX - first[0]) + Math.abs(e.screenY - first[1]) > 8) exit();
    });
    return;
  }
  for (const [name, limit] of [['lat', 90], ['lon', 180]]) {
    const field = document.getElementById(name), message = document.getElementById(name + '-message');
    field.value = place()[name];
    field.addEventListener('input', () => {
      const value = field.value.trim() === '' ? NaN : Number(field.value);
      const ok = Math.abs(value) <= limit;
      message.textContent = ok ? '' : `Enter a number from -${limit} to ${limit}.`;
      if (ok) { localStorage.setItem(name, value); redraw(); }
    });
  }
}

if (typeof module !== 'undefined') module.exports = { position }; else start();
