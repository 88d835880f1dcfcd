// Stand-in for Microsoft Edge WebView2, a browser engine that can't run here: only what src/ calls.
// Navigate shows the address and whether the file it maps to exists; no page is drawn, no script runs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Allow }

    public class CoreWebView2Environment
    {
        public static void SetLoaderDllFolderPath(string folderPath)
        {
        }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool AreBrowserAcceleratorKeysEnabled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public string Uri { get; internal set; }
    }

    public class CoreWebView2
    {
        private readonly Dictionary<string, string> folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Label page;

        internal CoreWebView2(Label page)
        {
            this.page = page;
            Settings = new CoreWebView2Settings();
        }

        public CoreWebView2Settings Settings { get; private set; }

#pragma warning disable 67 // no script runs, so no page posts a message or opens a window
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
#pragma warning restore 67

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            folders[hostName] = folderPath;
        }

        public void Navigate(string uri)
        {
            Uri address = new Uri(uri);
            string folder;
            string file = folders.TryGetValue(address.Host, out folder)
                ? Path.Combine(folder, Uri.UnescapeDataString(address.AbsolutePath).TrimStart('/'))
                : null;
            page.Text = uri + "\n\n" + (file == null ? "No folder is mapped to " + address.Host
                : (File.Exists(file) ? "Found " : "Not found: ") + file);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly Label page = new Label { Dock = DockStyle.Fill, ForeColor = Color.Silver, UseMnemonic = false, TextAlign = ContentAlignment.MiddleCenter };

        public WebView2()
        {
            Controls.Add(page);
        }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(page);
            return Task.FromResult(0);
        }
    }
}
