/*
 * Tests CalrefenDownloadDiagnostics. It writes tab-separated download events (time, event name,
 * key=value details) to an event file in the account folder, but only for addresses on the
 * download.fionnapps host. The constructor sends that host and the ISP lookup service to
 * TestServer and deletes the event file.
 */
using System;
using System.IO;
using System.Linq;
using RecoverySetup.Common;
using RecoverySetup.Help;
using RecoverySetup.Until;
using Xunit;

namespace RecoverySetup.Tests
{
    public class CalrefenDownloadDiagnosticsTests
    {
        static readonly string EventFile = Utils.CreatUserRoleFilePath("calrefen_download_event.txt", SetupInfo.Current.AccountFolder);

        public CalrefenDownloadDiagnosticsTests()
        {
            // Under Mono, System.Management throws on the reader's first access (there is no WMI);
            // later accesses give empty values.
            try { var reader = LocalInfoReader.Instance; } catch (NotImplementedException) { }
            TestServer.Route("https://download.fionnapps.example/", "http://ip-api.com/");
            // Paths under /line/ get "Test ISP" and all other paths get an empty 200 reply, which
            // Begin records as isp and head=200:OK.
            TestServer.Answer(r => Tuple.Create(200, r.PathAndQuery.StartsWith("/line/") ? "Test ISP" : ""));
            File.Delete(EventFile);
        }

        [Fact]
        public void OnTheCalrefenHost_WritesBeginFirstProgressFailureFallbackAndComplete()
        {
            CalrefenDownloadDiagnostics.Begin("https://download.fionnapps.example/web/package/setup.exe");
            // Only the first progress report gets a line: 512 of 2048 is percent=25, and the 1024
            // report adds nothing.
            CalrefenDownloadDiagnostics.RecordProgress(512, 2048);
            CalrefenDownloadDiagnostics.RecordProgress(1024, 2048);
            // The newline in the error text is written as a space, which keeps each event on one
            // line.
            CalrefenDownloadDiagnostics.RecordFailure("timeout", "line1\nline2", "user", "retry");
            CalrefenDownloadDiagnostics.SendCalrefenFailBeforeFallback("slow");
            CalrefenDownloadDiagnostics.SendComplete(2048);

            var lines = File.ReadAllLines(EventFile).Select(l => l.Split('\t')).ToArray();
            Assert.Equal(new[] { "begin", "first_progress", "failure", "fionFail", "Complet" }, lines.Select(l => l[1]));
            Assert.Contains("isp=Test ISP", lines[0][2]);
            Assert.Contains("head=200:OK", lines[0][2]);
            Assert.Contains("percent=25", lines[1][2]);
            Assert.Contains("error=line1 line2", lines[2][2]);
            Assert.Contains("received=1024;total=2048", lines[4][2]);
        }

        [Fact]
        public void OnAnotherHost_WritesNothing()
        {
            // On any other host nothing is written and the file is never created.
            CalrefenDownloadDiagnostics.Begin("https://packages.vendor.example/web/package/setup.exe");
            CalrefenDownloadDiagnostics.RecordProgress(512, 2048);
            CalrefenDownloadDiagnostics.RecordFailure("timeout", "error", "user", "retry");
            CalrefenDownloadDiagnostics.SendComplete(2048);

            Assert.False(File.Exists(EventFile));
        }
    }
}
