using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace SkyTonight
{
    /// <summary>
    /// Runs the bundled HTML settings page and the display page inside Microsoft
    /// Edge WebView2 (which ships with Windows 11), both off a packaged local
    /// folder.
    /// </summary>
    internal static class WebHost
    {
        private const string HostName = "skytonight.local";
        private const string WebPrefix = "web/";

        /// <summary>Where the runtime profile (cookies, caches) lives.</summary>
        internal static string DataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Minovio Design", "Sky Tonight");
            }
        }

        public static string PageUrl(string mode)
        {
            return "https://" + HostName + "/index.html?mode=" + mode + "&trial=" + (License.IsLicensed ? "0" : "1");
        }

        private static Task<CoreWebView2Environment> environment;

        /// <summary>
        /// The loader folder must be set before the first environment is created. The task is
        /// cached, so every caller shares one environment.
        /// </summary>
        private static Task<CoreWebView2Environment> GetEnvironment()
        {
            if (environment == null)
            {
                CoreWebView2Environment.SetLoaderDllFolderPath(Unpack());
                environment = CoreWebView2Environment.CreateAsync(null, Path.Combine(DataFolder, "WebView2"), null);
            }
            return environment;
        }

        /// <summary>
        /// Copies the bundled web content (and the right
        /// bitness of WebView2Loader.dll) into a per-build folder under
        /// %LOCALAPPDATA%.
        /// </summary>
        /// <returns>The folder holding WebView2Loader.dll.</returns>
        private static string Unpack()
        {
            // Keyed on the identity of the binary, so each build extracts its own copy.
            string key = typeof(WebHost).Assembly.ManifestModule.ModuleVersionId.ToString("N").Substring(0, 12);
            // The first 12 hex digits of the module version id give each build its own folder.
            string folder = Path.Combine(DataFolder, "app-" + key);
            string marker = Path.Combine(folder, ".unpacked");
            // The marker is written only after every file is copied, so an interrupted extraction
            // is repeated on the next run.
            if (File.Exists(marker)) return folder;

            Directory.CreateDirectory(folder);
            Assembly asm = typeof(WebHost).Assembly;

            string bitness = Environment.Is64BitProcess ? (IsArm64() ? "arm64" : "x64") : "x86";
            foreach (string name in asm.GetManifestResourceNames())
            {
                string target = null;
                // For example, "web/css/a.css" becomes folder\css\a.css. Only the loader matching
                // this process's architecture is copied, and it is renamed to WebView2Loader.dll.
                if (name.StartsWith(WebPrefix))
                    target = Path.Combine(folder, name.Substring(WebPrefix.Length).Replace('/', Path.DirectorySeparatorChar));
                else if (name == "lib/WebView2Loader-" + bitness + ".dll")
                    target = Path.Combine(folder, "WebView2Loader.dll");

                if (target == null) continue;

                // Resource paths can be nested, so parent folders are created first.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream src = asm.GetManifestResourceStream(name))
                using (FileStream dst = File.Create(target))
                    src.CopyTo(dst);
            }

            File.WriteAllText(marker, DateTime.UtcNow.ToString("o"));
            CleanUpOldVersions(folder);
            return folder;
        }

        private static bool IsArm64()
        {
            string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? "";
            string wow = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? "";
            return arch.Equals("ARM64", StringComparison.OrdinalIgnoreCase)
                || wow.Equals("ARM64", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes content folders left behind by earlier builds. Folders that
        /// can't be deleted are left for a later launch.
        /// </summary>
        private static void CleanUpOldVersions(string keep)
        {
            try
            {
                foreach (string dir in Directory.GetDirectories(DataFolder, "app-*"))
                {
                    // The folder just extracted is never deleted.
                    if (string.Equals(dir, keep, StringComparison.OrdinalIgnoreCase)) continue;
                    try { Directory.Delete(dir, true); }
                    catch { /* still open in an old screensaver process; next launch gets it */ }
                }
            }
            catch { /* tidying up is optional */ }
        }

        public static async Task Open(WebView2 view, string mode, Action<string> onMessage)
        {
            // This is the colour the control shows before the page paints.
            view.DefaultBackgroundColor = System.Drawing.Color.FromArgb(2, 3, 10);
            CoreWebView2Environment env = await GetEnvironment();
            await view.EnsureCoreWebView2Async(env);
            CoreWebView2 core = view.CoreWebView2;

            // Usually returns straight away, because GetEnvironment has already unpacked and
            // written the marker.
            string folder = Unpack();

            core.SetVirtualHostNameToFolderMapping(HostName, folder, CoreWebView2HostResourceAccessKind.Allow);
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.AreBrowserAcceleratorKeysEnabled = false;

            core.WebMessageReceived += (s, e) =>
            {
                string msg;
                // A message that isn't a string throws here and is ignored.
                try { msg = e.TryGetWebMessageAsString(); }
                catch (ArgumentException) { return; }
                if (onMessage != null) onMessage(msg);
            };

            // Pop-ups open in the default browser instead.
            core.NewWindowRequested += (s, e) => { e.Handled = true; try { Process.Start(e.Uri); } catch { /* ignore */ } };

            core.Navigate(PageUrl(mode));
        }
    }
}
