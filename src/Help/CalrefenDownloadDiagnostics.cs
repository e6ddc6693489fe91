/*
 * Records diagnostics for a download only when its URL's host matches the fixed host constant.
 * Begin resets the shared state. On a match, it gathers DNS addresses, a HEAD probe, ISP text and
 * CDN settings into one message. The later calls (progress, failure, pre-fallback failure and
 * completion) do nothing unless Begin made that match. Each event is appended to a per-account
 * text log, and every event except first progress is also sent through PostClient. Each public
 * method catches its own exceptions.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using RecoverySetup.Common;
using RecoverySetup.Models;
using RecoverySetup.Until;

namespace RecoverySetup.Help
{
    /// <summary>
    /// Download diagnostics, active only when the URL's host is the Calrefen host. State is static,
    /// so only one download is tracked at a time.
    /// </summary>
    public static class CalrefenDownloadDiagnostics
    {
        private const string CalrefenHost = "download.fionnapps.example";
        /// <summary>
        /// Serializes appends to the log file; the state fields themselves are not locked.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private static bool isEnabled;
        private static string currentUrl = "";
        private static string currentHost = "";
        private static DateTime beginTime = DateTime.MinValue;
        private static bool hasFirstProgress;
        /// <summary>
        /// Latest byte counts from RecordProgress, repeated in later failure and completion events.
        /// </summary>
        private static long lastReceived;
        private static long lastTotal;

        public static bool IsEnabled
        {
            get { return isEnabled; }
        }

        public static void Begin(string url)
        {
            try
            {
                Uri uri;
                // An unparsable URL resets all state, which disables the later calls until the
                // next Begin.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    Reset();
                    return;
                }

                currentUrl = url;
                currentHost = uri.Host;
                isEnabled = string.Equals(currentHost, CalrefenHost, StringComparison.OrdinalIgnoreCase);
                // State is reset for every absolute URL, even one on another host, so figures from
                // an earlier download never carry over.
                beginTime = DateTime.Now;
                hasFirstProgress = false;
                lastReceived = 0;
                lastTotal = 0;

                if (!isEnabled)
                {
                    return;
                }

                // Building the message does synchronous network work: a DNS lookup, a HEAD request
                // with a 5 s timeout and an ISP query with a 3 s timeout. Begin can therefore
                // block the caller for several seconds.
                var message = BuildBeginMessage(uri);
                WriteEvent("begin", message);
                PostClient.SendCalrefenClineDown("begin", message);
            }
            catch (Exception ex)
            {
                WriteEvent("begin_error", ex.Message);
            }
        }

        public static void RecordProgress(long received, long total)
        {
            if (!isEnabled)
            {
                return;
            }

            try
            {
                lastReceived = received;
                lastTotal = total;
                // Example: received 512 with total 2048 gives 25; a total of 0 or less gives 0
                // instead of dividing.
                var percent = total > 0 ? Math.Round(received * 100.0 / total, 2) : 0;
                // Only the first progress call is logged, with the milliseconds since Begin; later
                // calls just update the counts.
                if (!hasFirstProgress)
                {
                    hasFirstProgress = true;
                    var firstMessage = string.Format(
                        "first_progress_ms={0};received={1};total={2};percent={3}",
                        (int)(DateTime.Now - beginTime).TotalMilliseconds,
                        received,
                        total,
                        percent);
                    WriteEvent("first_progress", firstMessage);
                }
            }
            catch (Exception ex)
            {
                WriteEvent("progress_error", ex.Message);
            }
        }

        public static void RecordFailure(string category, string originalError, string cancelSource, string fallbackReason)
        {
            if (!isEnabled)
            {
                return;
            }

            try
            {
                var message = string.Format(
                    "category={0};error={1};cancelSource={2};fallbackReason={3};received={4};total={5};elapsedMs={6}",
                    category,
                    Clip(originalError),
                    cancelSource,
                    fallbackReason,
                    lastReceived,
                    lastTotal,
                    (int)(DateTime.Now - beginTime).TotalMilliseconds);
                WriteEvent("failure", message);
                PostClient.SendCalrefenClineDown("fail", message);
            }
            catch (Exception ex)
            {
                WriteEvent("failure_error", ex.Message);
            }
        }

        public static void SendCalrefenFailBeforeFallback(string reason)
        {
            if (!isEnabled)
            {
                return;
            }

            try
            {
                // Includes the configured fallback URL so the log shows where the download goes
                // next.
                var message = "reason=" + Clip(reason) + ";url=" + currentUrl + ";fallback=" + SetupInfo.Current.DownLoadFallbackURL;

                WriteEvent("fionFail", message);
                PostClient.SendCalrefenClineDown("fionFail", message);
            }
            catch (Exception ex)
            {
                WriteEvent("fionFail_error", ex.Message);
            }
        }

        public static void SendComplete(long length)
        {
            if (!isEnabled)
            {
                return;
            }

            try
            {
                var message = string.Format(
                    "length={0};received={1};total={2};elapsedMs={3}",
                    length,
                    lastReceived,
                    lastTotal,
                    (int)(DateTime.Now - beginTime).TotalMilliseconds);
                WriteEvent("Complet", message);
                PostClient.SendCalrefenClineDown("Complet", message);
            }
            catch (Exception ex)
            {
                WriteEvent("complete_error", ex.Message);
            }
        }

        private static void Reset()
        {
            isEnabled = false;
            currentUrl = "";
            currentHost = "";
            beginTime = DateTime.MinValue;
            hasFirstProgress = false;
            lastReceived = 0;
            lastTotal = 0;
        }

        private static string BuildBeginMessage(Uri uri)
        {
            var list = new List<string>();
            list.Add(string.Format("url={0}", uri));
            list.Add("host=" + uri.Host);
            list.Add("role=" + SetupInfo.Current.DownloadCdnRole);
            list.Add("downloadHost=" + SetupInfo.Current.DownloadCdnHost);
            list.Add("country=" + LocalInfoReader.Instance.Country);
            list.Add("isp=" + GetIspInfo());
            list.Add("dns=" + GetDnsInfo(uri.Host));
            list.Add("head=" + GetHeadInfo(uri));
            return string.Join(";", list);
        }

        /// <summary>
        /// Returns the resolved addresses joined by commas, or a dns_error text; it never throws.
        /// </summary>
        private static string GetDnsInfo(string host)
        {
            try
            {
                var addresses = System.Net.Dns.GetHostAddresses(host);
                var value = string.Join(",", addresses.Select(item => item.ToString()));
                return Clip(value);
            }
            catch (Exception ex)
            {
                return "dns_error:" + Clip(ex.Message);
            }
        }

        private static string GetHeadInfo(Uri uri)
        {
            try
            {
                // Redirects are followed, so the reported status and length belong to the final
                // target.
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "HEAD";
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;
                request.AllowAutoRedirect = true;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return string.Format(
                        "{0}:{1};length={2};type={3}",
                        (int)response.StatusCode,
                        response.StatusCode,
                        response.ContentLength,
                        response.ContentType);
                }
            }
            catch (Exception ex)
            {
                return "head_error:" + Clip(ex.Message);
            }
        }

        private static string GetIspInfo()
        {
            try
            {
                // Plain HTTP query to a public IP lookup service that returns only the ISP name as
                // text.
                var request = (HttpWebRequest)WebRequest.Create("http://ip-api.com/line/?fields=isp");
                request.Method = "GET";
                request.Timeout = 3000;
                request.ReadWriteTimeout = 3000;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    return Clip(reader.ReadToEnd().Trim());
                }
            }
            catch (Exception ex)
            {
                return "isp_error:" + Clip(ex.Message);
            }
        }

        private static void WriteEvent(string state, string message)
        {
            try
            {
                lock (SyncRoot)
                {
                    // The log path is resolved on each write from the account folder, and write
                    // failures are ignored.
                    var path = Utils.CreatUserRoleFilePath("calrefen_download_event.txt", SetupInfo.Current.AccountFolder);
                    // Each line holds a millisecond timestamp, the state and the message,
                    // separated by tabs.
                    var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}{3}", DateTime.Now, state, message, Environment.NewLine);
                    System.IO.File.AppendAllText(path, line, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns line breaks into spaces so one event stays on one log line, then keeps at most 500
        /// characters; null or empty gives "".
        /// </summary>
        private static string Clip(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            value = value.Replace("\r", " ").Replace("\n", " ");
            return value.Length > 500 ? value.Substring(0, 500) : value;
        }


    }
}
