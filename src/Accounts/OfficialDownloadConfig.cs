/*
 * On official builds only, loads the gray config JSON, first from its cached file and then from
 * GrayUrl, and applies it by choosing a package role and a host role and setting the download URL
 * through InstallVersion. Apply validates the version table, package name and host, delegates URL
 * building to GetDownLoadURL and overrides the result when the host is a bare "/package" path.
 * Role choices persist in small files, so later runs reuse them. Reads are capped at 128K
 * characters, and every failure is reported through AdsHelper.ReportOfficial.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RecoverySetup.Common;
using RecoverySetup.Models;

namespace RecoverySetup.Accounts
{
    internal static class OfficialDownloadConfig
    {
        /// <summary>
        /// Only official builds use this path; every failure is reported and swallowed, leaving the
        /// earlier download settings, or those of the cached config, unchanged.
        /// </summary>
        internal static void Load(bool isGetDownload)
        {
            if (SetupInfo.Current.Platform != PublishPlatform.Official) return;
            try
            {
                var path = SetupInfo.Current.GrayRoleLocationPath;
                if (File.Exists(path))
                {
                    // The cached config stands until a fresh download applies; one that fails to
                    // parse or apply is reported.
                    try { Apply(ReadConfig(path), isGetDownload); }
                    catch (Exception ex) { Help.AdsHelper.ReportOfficial("config-cache", ex); }
                }
                // Timeouts are 5 seconds. A fresh config is cached only after Apply succeeds, so
                // an invalid download never replaces the cached file.
                var request = (HttpWebRequest)WebRequest.Create(SetupInfo.Current.GrayUrl);
                request.Timeout = 5000; request.ReadWriteTimeout = 5000;
                using (var response = request.GetResponse()) using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var json = ReadBounded(reader); Apply(json, isGetDownload);
                    try { File.WriteAllText(path, json, new UTF8Encoding(false)); } catch (Exception ex) { Help.AdsHelper.ReportOfficial("config-persist", ex); }
                }
            }
            catch (Exception ex) { Help.AdsHelper.ReportOfficial("config-load", ex); }
        }

        /// <summary>
        /// Throws InvalidDataException on missing version, role or package name, or on a bad host;
        /// Load's catches report these.
        /// </summary>
        internal static void Apply(string json, bool isGetDownload)
        {
            if (SetupInfo.Current.Platform != PublishPlatform.Official) return;
            var root = JObject.Parse(json);
            var config = root["config"] as JObject;
            var version = config?["version"] as JObject;
            if (version == null) throw new InvalidDataException("missing-version");
            var dic = version.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            // Only entries with a matching "<role>-name" key count as roles.
            var roles = version.Properties().Where(p => version[p.Name + "-name"] != null).Select(p => p.Name).ToArray();
            var role = ChooseRole(roles, config["ab_config"], AccountConfig.locationRolePath);
            var fileName = Help.AdsHelper.NormalizeOfficialFileName(dic[role + "-name"]);
            if (fileName == null) throw new InvalidDataException("invalid-package-name");
            dic[role + "-name"] = Uri.EscapeDataString(fileName);
            var hosts = config["host"] as JObject;
            // The host role is chosen separately and persisted in host_role.txt next to the
            // package role file; without a host table and weights it equals the package role.
            var hostRole = hosts != null && config["host_ab_config"] != null ? ChooseRole(hosts.Properties().Select(p => p.Name).ToArray(),
                config["host_ab_config"], Path.Combine(Path.GetDirectoryName(AccountConfig.locationRolePath), "host_role.txt")) : role;
            var host = hosts?[hostRole]?.Value<string>();
            if (host == null) dic.TryGetValue(role + "-host", out host);
            if (!string.IsNullOrWhiteSpace(host))
            {
                // Accepts only absolute https hosts without user info, query or fragment.
                if (!Uri.TryCreate(host, UriKind.Absolute, out var u) || u.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(u.UserInfo) || !string.IsNullOrEmpty(u.Query) || !string.IsNullOrEmpty(u.Fragment)) throw new InvalidDataException("invalid-host");
                var path = u.AbsolutePath.TrimEnd('/');
                // A path ending in "/package" but not "/web/package" is used directly:
                // GetDownLoadURL runs without the host to set the fallback fields, then the URL is
                // rebuilt as host + "/" + file name.
                if (path.EndsWith("/package", StringComparison.OrdinalIgnoreCase) && !path.EndsWith("/web/package", StringComparison.OrdinalIgnoreCase))
                {
                    dic.Remove(role + "-host");
                    InstallVersion.GetDownLoadURL(dic, role, isGetDownload);
                    SetupInfo.Current.DownLoadURL = host.TrimEnd('/') + "/" + Uri.EscapeDataString(fileName);
                    SetupInfo.Current.DownloadCdnHost = host.TrimEnd('/');
                    SetupInfo.Current.IsBunnyDownloadRole = !string.Equals(u.Host, new Uri("https://packages.vendor.example").Host, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    dic[role + "-host"] = host.TrimEnd('/');
                    InstallVersion.GetDownLoadURL(dic, role, isGetDownload);
                }
            }
            else { dic.Remove(role + "-host"); InstallVersion.GetDownLoadURL(dic, role, isGetDownload); }
            // Overrides the role that GetDownLoadURL stored, recording the host role instead;
            // ConfigCurrentVersion is set here for roles of any length.
            SetupInfo.Current.DownloadCdnRole = hostRole;
            SetupInfo.Current.ConfigCurrentVersion = dic[role];
            InstallVersion.SaveDownloadHostTrace("resolve_official_url", SetupInfo.Current.DownLoadURL);
        }

        private static string ChooseRole(string[] roles, JToken weights, string path)
        {
            if (roles.Length == 0) throw new InvalidDataException("missing-role");
            // A persisted choice of at most 4096 bytes that is still a current role wins; anything
            // else falls through to a fresh pick.
            try { var existing = File.Exists(path) && new FileInfo(path).Length <= 4096 ? File.ReadAllText(path, Encoding.UTF8).Trim() : null; if (roles.Contains(existing)) return existing; }
            catch (Exception ex) { Help.AdsHelper.ReportOfficial("role-read", ex); }
            var valid = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>();
            var arr = weights as JArray;
            if (arr != null) foreach (var item in arr.OfType<JObject>()) foreach (var p in item.Properties())
            {
                if (!roles.Contains(p.Name)) continue;
                double d;
                // Keeps only weights for known roles that parse as positive, finite
                // invariant-culture numbers.
                if (double.TryParse(p.Value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) && d > 0 && !double.IsInfinity(d)) valid.Add(new System.Collections.Generic.Dictionary<string, string> { { p.Name, p.Value.ToString() } });
            }
            // With no usable weights, "a" is picked if present, otherwise the first role.
            var picked = valid.Count == 0 ? (roles.Contains("a") ? "a" : roles[0]) : InstallVersion.configRoleTraffic(valid, true);
            if (!roles.Contains(picked)) throw new InvalidDataException("invalid-role");
            try { File.WriteAllText(path, picked, new UTF8Encoding(false)); }
            catch (Exception ex) { Help.AdsHelper.ReportOfficial("role-persist", ex); }
            return picked;
        }
        private static string ReadConfig(string path) { using (var reader = new StreamReader(path, Encoding.UTF8)) return ReadBounded(reader); }
        private static string ReadBounded(TextReader reader)
        {
            // A buffer of 131073 chars: filling it completely means the input exceeded 131072
            // chars, so the read is rejected instead of truncated.
            var buffer = new char[128 * 1024 + 1]; var total = 0; int n;
            while (total < buffer.Length && (n = reader.Read(buffer, total, buffer.Length - total)) > 0) total += n;
            if (total == buffer.Length) throw new InvalidDataException("oversized-config");
            return new string(buffer, 0, total);
        }
    }
}
