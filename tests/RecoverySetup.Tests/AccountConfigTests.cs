/*
 * Tests how AccountConfig downloads the account config into SetupInfo.Current.config_dic and how
 * InstallVersion.SaveConfigFile picks a download role by weight. The picked role is written to
 * locationRolePath and decides the download and fallback addresses and the version. The
 * constructor points SetupInfo at TestServer and a temp account file, and deletes any stored role
 * so each test starts with no role. Dispose clears the shared config_dic.
 */
using System;
using System.IO;
using RecoverySetup.Accounts;
using RecoverySetup.Common;
using Xunit;

namespace RecoverySetup.Tests
{
    public class AccountConfigTests : IDisposable
    {
        readonly string accountFile = Path.GetTempFileName();

        public AccountConfigTests()
        {
            SetupInfo.Current.Init(s => { s.url = TestServer.BaseUrl + "account.json"; s.AccountLocationPath = accountFile; });
            // A stored role beats the weights, as the second half of the role test shows, so it
            // must be gone before each pick.
            File.Delete(AccountConfig.locationRolePath);
        }

        public void Dispose()
        {
            SetupInfo.Current.config_dic = null;
            File.Delete(accountFile);
        }

        static void SaveConfig(string weights)
        {
            // Wraps the given ab_config weights in a config with roles a and c, where only c has
            // its own c-host.
            InstallVersion.SaveConfigFile(new AccountConfig().JsonToDictionary("{\"config\":{\"isOpen\":true,\"ab_config\":" + weights +
                ",\"version\":{\"a\":\"1.0\",\"a-name\":\"a.exe\",\"c\":\"2.0\",\"c-name\":\"c.exe\",\"c-host\":\"https://cdn.example/\"}}}"));
        }

        [Fact]
        public void DownLoadAccountConfig_SetsTheConfigAndRunsSureDelegate()
        {
            TestServer.Answer(200, "{\"BDConfig\":{\"landing.example\":\"token-landing\"}}");
            var sure = false;

            new AccountConfig { SureDelegate = () => sure = true }.DownLoadAccountConfig();

            Assert.True(sure);
            Assert.True(SetupInfo.Current.config_dic.ContainsKey("BDConfig"));
        }

        [Fact]
        public void CompletDownConfigFile_GivesFalseWhenTheServerFails()
        {
            TestServer.Answer(500, "busy");
            Assert.False(AccountConfig.CompletDownConfigFile());

            TestServer.Answer(200, "{}");
            Assert.True(AccountConfig.CompletDownConfigFile());
        }

        [Fact]
        public void SaveConfigFile_PicksARoleByWeight_StoresIt_AndBuildsItsAddress()
        {
            // With weights a=0 and c=1 only c can be picked; its address is c-host +
            // "web/package/" + c-name, and the fallback uses the vendor host.
            SaveConfig("[{\"a\":\"0\"},{\"c\":\"1\"}]");

            Assert.Equal("c", File.ReadAllText(AccountConfig.locationRolePath));
            Assert.Equal("https://cdn.example/web/package/c.exe", SetupInfo.Current.DownLoadURL);
            Assert.Equal("https://packages.vendor.example/web/package/c.exe", SetupInfo.Current.DownLoadFallbackURL);
            Assert.Equal("2.0", SetupInfo.Current.ConfigCurrentVersion);
            Assert.True(SetupInfo.Current.IsBunnyDownloadRole);

            // With "a" already stored, the weights are not used: a has no host of its own, so its
            // address is on the vendor host and IsBunnyDownloadRole is false.
            File.WriteAllText(AccountConfig.locationRolePath, "a");
            SaveConfig("[{\"a\":\"0\"},{\"c\":\"1\"}]");

            Assert.Equal("https://packages.vendor.example/web/package/a.exe", SetupInfo.Current.DownLoadURL);
            Assert.False(SetupInfo.Current.IsBunnyDownloadRole);
        }

        [Fact]
        public void SaveConfigFile_WithWeightsThatRoundToZero_PicksA()
        {
            // Both weights are positive but small; the pick still falls back to role a.
            SaveConfig("[{\"c\":\"0.004\"},{\"a\":\"0.001\"}]");

            Assert.Equal("a", File.ReadAllText(AccountConfig.locationRolePath));
        }
    }
}
