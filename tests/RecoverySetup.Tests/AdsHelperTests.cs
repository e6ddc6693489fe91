/*
 * Tests how AdsHelper finds the campaign record for an installer and stores it in
 * SendNetPowerTools.SemDic. On the official platform, the name given to InitializeOfficialFileName
 * goes to a lookup function. The record it returns is cached as <name>.json under the account
 * folder, and the name is kept in FileRecovery_Ads_Official.txt. Other platforms ask the SEM
 * server using the running exe's name. SemDic is static, so the constructor and Dispose both
 * replace it. Dispose also restores the Official platform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RecoverySetup.Common;
using RecoverySetup.Help;
using RecoverySetup.Models;
using Xunit;

namespace RecoverySetup.Tests
{
    public class AdsHelperTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder stands in for ApplicationData, so the caches of one test cannot
        /// feed another.
        /// </summary>
        readonly string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        string AccountFile(string name) => Path.Combine(appData, SetupInfo.Current.AccountFolder, name);

        public AdsHelperTests()
        {
            // SemDic is static and shared by every test.
            SendNetPowerTools.SemDic = new Dictionary<string, object>();
        }

        public void Dispose()
        {
            SendNetPowerTools.SemDic = new Dictionary<string, object>();
            SetupInfo.Current.Init(s => s.Platform = PublishPlatform.Official);
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        [Fact]
        public async Task OfficialLookup_PutsTheRecordIntoSemDic_AndALaterRunUsesTheCache()
        {
            AdsHelper.InitializeOfficialFileName("Setup_k7.exe", appData);
            await AdsHelper.GetOfficialAdvertisementByFileNameAsync(name => new Dictionary<string, object> { { "keywordid", "k7:" + name } });

            Assert.Equal("k7:Setup_k7.exe", SendNetPowerTools.SemDic["keywordid"]);
            Assert.Equal("Setup_k7.exe", SendNetPowerTools.SemDic["fName"]);
            Assert.True(File.Exists(AccountFile("Setup_k7.exe.json")));
            Assert.Equal("Setup_k7.exe", File.ReadAllText(AccountFile("FileRecovery_Ads_Official.txt")));

            // The second run uses a renamed copy of the installer. It gets the cached record
            // without calling the lookup, so lookups stays 0 and fName keeps the first name.
            SendNetPowerTools.SemDic = new Dictionary<string, object>();
            var lookups = 0;
            AdsHelper.InitializeOfficialFileName("Setup_k7 (1).exe", appData);
            await AdsHelper.GetOfficialAdvertisementByFileNameAsync(name => { lookups++; return null; });

            Assert.Equal(0, lookups);
            Assert.Equal("k7:Setup_k7.exe", SendNetPowerTools.SemDic["keywordid"]);
            Assert.Equal("Setup_k7.exe", SendNetPowerTools.SemDic["fName"]);
        }

        [Fact]
        public async Task OfficialLookup_ThatFindsNothing_LeavesSemDic()
        {
            // A lookup that returns an empty record leaves the very same SemDic object in place
            // and writes no cache file.
            var earlier = SendNetPowerTools.SemDic = new Dictionary<string, object> { { "keywordid", "earlier" } };
            AdsHelper.InitializeOfficialFileName("Setup_none.exe", appData);
            await AdsHelper.GetOfficialAdvertisementByFileNameAsync(name => new Dictionary<string, object>());

            Assert.Same(earlier, SendNetPowerTools.SemDic);
            Assert.Equal("earlier", SendNetPowerTools.SemDic["keywordid"]);
            Assert.False(File.Exists(AccountFile("Setup_none.exe.json")));
        }

        [Fact]
        public void NormalizeOfficialFileName_KeepsOnlyABareExeName()
        {
            // The BOM and surrounding spaces are trimmed and case is kept. A folder part is
            // refused, as is 252 's' + ".exe", a 256-character name, and null gives null.
            Assert.Equal("setup.exe", AdsHelper.NormalizeOfficialFileName(" \uFEFFsetup.exe "));
            Assert.Equal("Setup.EXE", AdsHelper.NormalizeOfficialFileName("Setup.EXE"));
            Assert.Null(AdsHelper.NormalizeOfficialFileName("dir\\setup.exe"));
            Assert.Null(AdsHelper.NormalizeOfficialFileName(new string('s', 252) + ".exe"));
            Assert.Null(AdsHelper.NormalizeOfficialFileName(null));
        }

        [Fact]
        public void NonOfficialLookup_AsksTheGoogleAdsRecordByInstallerName_AndCachesIt()
        {
            // Requests to the SEM host are sent to TestServer, which records them.
            TestServer.Route("https://sem.tools.example/");
            TestServer.Answer(200, "{\"code\":200,\"data\":{\"keywordid\":\"g-1\"}}");
            SetupInfo.Current.Init(s => s.Platform = PublishPlatform.QH360SEM);
            // The exe name is the test runner's own. Both cache files in the real ApplicationData
            // folder are deleted so the lookup has to reach the server.
            var exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SetupInfo.Current.AccountFolder);
            File.Delete(Path.Combine(folder, "FileRecovery_Ads_Official.txt"));
            File.Delete(Path.Combine(folder, exeName + ".json"));

            // The call is not awaited, so the loop polls SemDic for up to 100 × 100 ms = 10
            // seconds.
            AdsHelper.GetAdvertisementByFileNameAsync();
            for (var i = 0; i < 100 && !SendNetPowerTools.SemDic.ContainsKey("keywordid"); i++) Thread.Sleep(100);

            Assert.Equal("g-1", SendNetPowerTools.SemDic["keywordid"]);
            Assert.Equal("/pull/record/getDownloadLog?fileName=" + exeName, TestServer.Requests.Single().PathAndQuery);
            Assert.True(File.Exists(Path.Combine(folder, exeName + ".json")));
        }
    }
}
