/*
 * Hosts the web-based settings page in a WebView2 control above a footer row that shows licence
 * status and licence actions. The constructor builds the layout, shows the stored licence state
 * and starts a quiet background recheck. OnLoad then opens the page through WebHost.Open; if that
 * fails, the view is replaced by an error label and pageFailed stops later reloads. Licence
 * changes flow through UpdateLicence, which refreshes the footer, and ReloadPage, which navigates
 * again so the page URL's trial flag matches the new state. Slow licence work runs on the thread
 * pool via RunInBackground, and its result is handed back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace SkyTonight
{
    internal class SettingsForm : Form
    {
        private const string WebsiteUrl = "https://www.clarkedesign.co.uk";

        private readonly WebView2 view;
        private readonly Label lblLicence;
        private readonly Button btnBuy;
        private readonly Button btnLicence;
        /// <summary>
        /// Set only when WebView2 could not start. ReloadPage checks it so it never navigates a
        /// view that has been taken off the form.
        /// </summary>
        private bool pageFailed;

        public SettingsForm()
        {
            // Layout is suspended while every control is created and added, then resumed once at
            // the end of the constructor.
            SuspendLayout();
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font("Segoe UI", 9F);
            Text = "Sky Tonight Screensaver";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1100, 720);
            MinimumSize = new Size(900, 600);
            MinimizeBox = false;
            // Icon extraction can throw, and the form then keeps its default icon.
            try { Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
            catch { /* default icon */ }

            view = new WebView2 { Dock = DockStyle.Fill };

            lblLicence = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(300, 0),
                Anchor = AnchorStyles.Left,
                Margin = new Padding(3, 3, 12, 3)
            };
            btnBuy = new Button { Text = "Buy a licence", AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(6, 0, 6, 0) };
            btnLicence = new Button { AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(6, 0, 6, 0) };
            Button btnTest = new Button { Text = "Test full screen", AutoSize = true, Anchor = AnchorStyles.Right, Padding = new Padding(6, 0, 6, 0) };
            Button btnClose = new Button { Text = "Close", AutoSize = true, Anchor = AnchorStyles.Right, MinimumSize = new Size(88, 0), DialogResult = DialogResult.OK };
            AcceptButton = btnClose;
            CancelButton = btnClose;

            // Seven columns: logo, licence text, buy, licence button, an empty 100% spacer in
            // column 4, then test and close. The spacer pushes the last two buttons to the right
            // edge.
            TableLayoutPanel row = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 7,
                Padding = new Padding(10, 8, 10, 8),
                BackColor = SystemColors.Control
            };
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.Controls.Add(Logo(), 0, 0);
            row.Controls.Add(lblLicence, 1, 0);
            row.Controls.Add(btnBuy, 2, 0);
            row.Controls.Add(btnLicence, 3, 0);
            row.Controls.Add(btnTest, 5, 0);
            row.Controls.Add(btnClose, 6, 0);

            // The view is added before the footer, so the bottom-docked row claims its strip first
            // and the fill-docked view gets only the space above it.
            Controls.Add(view);
            Controls.Add(row);
            ResumeLayout(true);

            // Shows the stored state at once; RecheckLicence may update it later from a background
            // thread.
            UpdateLicence();
            RecheckLicence();
            btnBuy.Click += (s, a) => OpenUrl("https://clarkedesign.lemonsqueezy.com/buy/REPLACE-WITH-CHECKOUT-ID");
            btnLicence.Click += (s, a) =>
            {
                // One button serves two roles, picked from the licence state at click time,
                // matching the caption UpdateLicence set.
                if (License.IsLicensed) DeactivateLicence();
                else EnterLicence();
            };
            btnTest.Click += (s, a) => TestFullScreen();
        }

        /// <summary>
        /// async void because this is an event override, so any failure from WebHost.Open must be
        /// caught here or it would escape the form.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                await WebHost.Open(view, "settings", null);
            }
            catch (Exception ex)
            {
                pageFailed = true;
                // The dead WebView2 is removed and a centred label showing the exception message
                // takes its place.
                Controls.Remove(view);
                Label l = new Label
                {
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = "Sky Tonight needs Microsoft Edge WebView2, which comes with Windows 11.\nIt couldn't be started:\n\n" + ex.Message
                };
                Controls.Add(l);
                l.BringToFront();
            }
        }

        // ---- footer widgets ------------------------------------------

        private Control Logo()
        {
            Image img = null;
            // The stream is null when the resource is absent, and the footer then falls back to a
            // text link that opens the same site.
            using (Stream s = typeof(SettingsForm).Assembly.GetManifestResourceStream("minovio-logo.png"))
            {
                if (s != null)
                    using (Image raw = Image.FromStream(s))
                        img = new Bitmap(raw);   // detach from the (disposed) stream
            }
            if (img == null)
            {
                LinkLabel ll = new LinkLabel { Text = "Minovio Design", AutoSize = true, Anchor = AnchorStyles.Left };
                ll.LinkClicked += (s, a) => OpenUrl(WebsiteUrl);
                return ll;
            }
            PictureBox pb = new PictureBox
            {
                Image = img,
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(150, 32),
                Cursor = Cursors.Hand,
                AccessibleName = "Minovio Website Design",
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 3, 16, 3)
            };
            pb.Click += (s, a) => OpenUrl(WebsiteUrl);
            new ToolTip().SetToolTip(pb, "Designed by Minovio Design: www.clarkedesign.co.uk");
            return pb;
        }

        private void OpenUrl(string url)
        {
            // Any failure to launch is shown in a message box instead of propagating out of the
            // click handler.
            try { Process.Start(url); }
            catch (Exception e) { MessageBox.Show(this, "Couldn't open " + url + "\n\n" + e.Message, Text); }
        }

        private void UpdateLicence()
        {
            bool licensed = License.IsLicensed;
            // An empty LicensedTo gives "Licensed. Thank you!"; a name X gives "Licensed to X.
            // Thank you!".
            lblLicence.Text = licensed
                ? ("Licensed" + (string.IsNullOrEmpty(License.LicensedTo) ? "." : " to " + License.LicensedTo + ".") + " Thank you!")
                : "Trial mode: a small caption shows on screen until you buy a licence.";
            // RecheckLicence compares this visibility before and after to detect a flip in licence
            // state.
            btnBuy.Visible = !licensed;
            btnLicence.Text = licensed ? "Deactivate on this PC" : "Enter licence key…";
        }

        private void ReloadPage()
        {
            // Navigate again so the page picks up the new licence state (e.g.
            // so the trial caption appears/disappears in the live preview).
            if (pageFailed || view.CoreWebView2 == null) return;
            view.CoreWebView2.Navigate(WebHost.PageUrl("settings"));
        }

        private void EnterLicence()
        {
            // ShowDialog blocks until the dialog closes, so the licence state read afterwards
            // reflects what was entered; a cancelled dialog leaves no reload and no message.
            using (LicenseForm f = new LicenseForm()) f.ShowDialog(this);
            UpdateLicence();
            if (License.IsLicensed)
            {
                ReloadPage();
                MessageBox.Show(this, "Thanks for buying Sky Tonight! The trial caption has been removed.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void DeactivateLicence()
        {
            if (MessageBox.Show(this, "Remove the licence from this PC? You can then use the key on another PC.",
                    Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
            // The button is disabled and the wait cursor shown for the whole background call; both
            // are restored in the callback whether or not it reports an error.
            btnLicence.Enabled = false;
            UseWaitCursor = true;
            // The callback treats a non-null string returned by Deactivate as a message to show as
            // a warning. It refreshes the footer and page either way.
            RunInBackground(License.Deactivate, error =>
            {
                btnLicence.Enabled = true;
                UseWaitCursor = false;
                UpdateLicence();
                ReloadPage();
                if (error != null)
                    MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            });
        }

        private void RecheckLicence()
        {
            // Quietly re-check a recent activation in the background.
            if (!License.IsLicensed) return;
            // The work returns null, so the callback ignores its argument and only looks at the
            // resulting state.
            RunInBackground(() => { License.RecheckIfDue(); return null; }, _ =>
            {
                bool buyWasVisible = btnBuy.Visible;
                UpdateLicence();
                // Reloads only when the state actually changed, avoiding a needless page reset in
                // the common case.
                if (buyWasVisible != btnBuy.Visible) ReloadPage();
            });
        }

        private void RunInBackground(Func<string> work, Action<string> done)
        {
            // The work runs on a pool thread; done is marshalled back with BeginInvoke only while
            // the form still has a live handle.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string result = work();
                try
                {
                    // The handle can be destroyed between this check and BeginInvoke; that
                    // InvalidOperationException is swallowed and the result dropped.
                    if (IsHandleCreated && !IsDisposed)
                        BeginInvoke((MethodInvoker)(() => done(result)));
                }
                catch (InvalidOperationException) { }
            });
        }

        private void TestFullScreen()
        {
            // Declared before assignment so the lambda captures the variable and reads the list
            // ShowOnAllScreens returns. This relies on the callback firing only after that call
            // has returned.
            List<ScreenSaverForm> forms = null;
            forms = Program.ShowOnAllScreens(() =>
            {
                foreach (ScreenSaverForm f in forms) f.Close();
                // Focus returns to this settings window once every full-screen form has been
                // closed.
                Activate();
            });
        }
    }
}
