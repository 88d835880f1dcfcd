using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace SkyTonight
{
    internal class ScreenSaverForm : Form
    {
        private readonly WebView2 view;
        private readonly Action onExit;

        public ScreenSaverForm(Rectangle bounds, Action onExit)
        {
            this.onExit = onExit;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(2, 3, 10);
            KeyPreview = true;

            view = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(view);
        }

        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                await WebHost.Open(view, "display", msg => { if (msg == "exit") onExit(); });
            }
            catch (Exception)
            {
                // No WebView2: stay dark, a key still ends it.
                Controls.Remove(view);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            onExit();
        }
    }
}
