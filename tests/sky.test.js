// The position rule the display rests on.
const test = require('node:test');
const assert = require('node:assert');
const { position } = require('../src/web/sky.js');

test('a star on the meridian at the latitude is at the zenith; six hours west is on the western horizon', () => {
  const j2000 = new Date(Date.UTC(2000, 0, 1, 12));   // GMST then is 18.697374558 h (published)
  const lst = 18.697374558 + 90 / 15 - 24;            // at 90° east
  assert.ok(Math.abs(position(lst, 50, 50, 90, j2000).alt - 90) < 0.01);
  const west = position(lst - 6, 0, 50, 90, j2000);
  assert.ok(Math.abs(west.alt) < 0.01 && Math.abs(west.az - 270) < 0.01);
});
