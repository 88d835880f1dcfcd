using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SkyTonight
{
    /// <summary>
    /// The licence, sold and checked through Lemon Squeezy's licence API. The
    /// activation is kept in a small file in WebHost's data folder.
    /// </summary>
    internal static class License
    {
        private const string Unreachable = "Couldn't reach the licence server: ";

        private static string StoreFile
        {
            get { return Path.Combine(WebHost.DataFolder, "licence.json"); }
        }

        private static JObject Stored()
        {
            return File.Exists(StoreFile) ? JObject.Parse(File.ReadAllText(StoreFile)) : null;
        }

        public static bool IsLicensed
        {
            get { return Stored() != null; }
        }

        public static string LicensedTo
        {
            get { return (string)Stored()?["name"]; }
        }

        /// <returns>Null on success, else a message for the user.</returns>
        public static string Activate(string key)
        {
            key = (key ?? "").Trim();
            if (key.Length == 0) return "Please enter your licence key.";
            try
            {
                JObject answer = Post("activate", new NameValueCollection { { "license_key", key }, { "instance_name", Environment.MachineName } });
                if ((bool?)answer["activated"] != true) return (string)answer["error"] ?? "The licence key was refused.";

                Directory.CreateDirectory(WebHost.DataFolder);
                File.WriteAllText(StoreFile, new JObject
                {
                    ["key"] = key,
                    ["instance"] = answer["instance"]["id"],
                    ["name"] = answer["meta"]["customer_name"],
                    ["activated"] = DateTime.UtcNow,
                    ["checked"] = DateTime.UtcNow
                }.ToString());
                return null;
            }
            catch (WebException e) { return Unreachable + e.Message; }
        }

        /// <returns>Null on success, else a message for the user.</returns>
        public static string Deactivate()
        {
            try
            {
                JObject answer = Post("deactivate", Instance(Stored()));
                if ((bool?)answer["deactivated"] != true) return (string)answer["error"] ?? "The licence couldn't be deactivated.";
                File.Delete(StoreFile);
                return null;
            }
            catch (WebException e) { return Unreachable + e.Message; }
        }

        /// <summary>
        /// Validates an activation younger than 30 days, at most once a day; one the
        /// server no longer holds valid (refunded or disabled) is removed.
        /// </summary>
        public static void RecheckIfDue()
        {
            JObject stored = Stored();
            DateTime now = DateTime.UtcNow;
            if (stored == null || now - (DateTime)stored["activated"] > TimeSpan.FromDays(30)
                || now - (DateTime)stored["checked"] < TimeSpan.FromDays(1)) return;
            try
            {
                if ((bool?)Post("validate", Instance(stored))["valid"] == false)
                {
                    File.Delete(StoreFile);
                    return;
                }
                stored["checked"] = now;
                File.WriteAllText(StoreFile, stored.ToString());
            }
            catch (WebException) { /* offline: keep it, try again next time */ }
        }

        private static NameValueCollection Instance(JObject stored)
        {
            return new NameValueCollection { { "license_key", (string)stored["key"] }, { "instance_id", (string)stored["instance"] } };
        }

        /// <summary>Posts form fields to the licence API; a refusal's 4xx answer is JSON too.</summary>
        private static JObject Post(string action, NameValueCollection fields)
        {
            string api = Environment.GetEnvironmentVariable("SKYTONIGHT_LICENCE_API") ?? "https://api.lemonsqueezy.com/v1/licenses/";
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                try
                {
                    return JObject.Parse(Encoding.UTF8.GetString(client.UploadValues(api + action, fields)));
                }
                catch (WebException e) when (e.Response != null)
                {
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                        return JObject.Parse(reader.ReadToEnd());
                }
            }
        }
    }
}
