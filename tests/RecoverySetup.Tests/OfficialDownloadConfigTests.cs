/*
 * Tests the official download config. AccountConfig.DownLoadAppConfig fetches JSON from GrayUrl.
 * OfficialDownloadConfig.Apply checks the hosts and package names, picks a role from the ab_config
 * weights unless one is stored, and writes it to locationRolePath. It then builds DownLoadURL from
 * the role's host and package name and sets the version and a vendor fallback address. A refused
 * config, failed fetch or oversized body leaves the earlier address. The constructor deletes the
 * stored role files and sets a known DownLoadURL, so each test can see whether it changed.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using RecoverySetup.Accounts;
using RecoverySetup.Common;
using Xunit;

namespace RecoverySetup.Tests
{
    public class OfficialDownloadConfigTests
    {
        /// <summary>
        /// host_role.txt sits next to the role file.
        /// </summary>
        static readonly string HostRolePath = Path.Combine(Path.GetDirectoryName(AccountConfig.locationRolePath), "host_role.txt");

        public OfficialDownloadConfigTests()
        {
            File.Delete(SetupInfo.Current.GrayRoleLocationPath);
            File.Delete(AccountConfig.locationRolePath);
            File.Delete(HostRolePath);
            SetupInfo.Current.GrayUrl = TestServer.BaseUrl + "gray.json";
            SetupInfo.Current.DownLoadURL = "https://earlier.example/setup.exe";
        }

        /// <summary>
        /// Builds a config with roles a and b on the same host, weighted 0.5 each by default.
        /// </summary>
        static string Config(string host = "https://cdn.example/", string aName = "setup-a.exe", string weights = "[{\"a\":\"0.5\"},{\"b\":\"0.5\"}]")
        {
            return new JObject
            {
                ["config"] = new JObject
                {
                    ["version"] = new JObject { ["a"] = "1.0.1", ["a-name"] = aName, ["b"] = "1.0.2", ["b-name"] = "setup-b.exe" },
                    ["ab_config"] = JArray.Parse(weights),
                    ["host"] = new JObject { ["a"] = host, ["b"] = host }
                }
            }.ToString();
        }

        [Fact]
        public void DownLoadAppConfig_ResolvesTheAddressOfTheStoredRole_FetchesAgain_AndKeepsTheCacheWhenTheFetchFails()
        {
            TestServer.Answer(200, Config());

            AccountConfig.DownLoadAppConfig(false);

            var role = File.ReadAllText(AccountConfig.locationRolePath);
            Assert.Contains(role, new[] { "a", "b" });
            Assert.Equal("https://cdn.example/web/package/setup-" + role + ".exe", SetupInfo.Current.DownLoadURL);
            Assert.Equal(role == "a" ? "1.0.1" : "1.0.2", SetupInfo.Current.ConfigCurrentVersion);
            // Each call makes one request.
            Assert.Single(TestServer.Requests);

            var other = role == "a" ? "b" : "a";
            // The stored role replaces the weights, while the host comes from the new fetch, so
            // the address moves to cdn2.
            File.WriteAllText(AccountConfig.locationRolePath, other);
            TestServer.Answer(200, Config("https://cdn2.example/"));
            AccountConfig.DownLoadAppConfig(false);

            Assert.Equal("https://cdn2.example/web/package/setup-" + other + ".exe", SetupInfo.Current.DownLoadURL);
            Assert.Single(TestServer.Requests);

            // The fetch fails after DownLoadURL was reset, yet it ends on the cdn2 address, so the
            // address is built from the last good config.
            TestServer.Answer(500, "busy");
            SetupInfo.Current.DownLoadURL = "https://earlier.example/setup.exe";
            AccountConfig.DownLoadAppConfig(false);

            Assert.Equal("https://cdn2.example/web/package/setup-" + other + ".exe", SetupInfo.Current.DownLoadURL);
        }

        /// <summary>
        /// Refused hosts: plain http, a host with a query, and a host with user info.
        /// </summary>
        [Theory]
        [InlineData("http://cdn.example/")]
        [InlineData("https://cdn.example/?q=1")]
        [InlineData("https://user@cdn.example/")]
        public void Apply_RefusesAnUnsafeHost_AndKeepsTheEarlierAddress(string host)
        {
            var error = Assert.Throws<InvalidDataException>(() => OfficialDownloadConfig.Apply(Config(host), false));

            Assert.Equal("invalid-host", error.Message);
            Assert.Equal("https://earlier.example/setup.exe", SetupInfo.Current.DownLoadURL);
        }

        [Fact]
        public void Apply_UsesAHostPathEndingInPackageAsItIs()
        {
            // A host path ending in /package/ is used without adding web/package. DownloadCdnHost
            // keeps it without the trailing slash, and the fallback still uses the vendor
            // web/package path.
            OfficialDownloadConfig.Apply(Config("https://files.example/dl/package/", weights: "[{\"a\":\"1\"}]"), false);

            Assert.Equal("https://files.example/dl/package/setup-a.exe", SetupInfo.Current.DownLoadURL);
            Assert.Equal("https://files.example/dl/package", SetupInfo.Current.DownloadCdnHost);
            Assert.Equal("https://packages.vendor.example/web/package/setup-a.exe", SetupInfo.Current.DownLoadFallbackURL);
        }

        /// <summary>
        /// Refused names: one with a folder part, one that is not .exe, and ".exe" with nothing
        /// before it.
        /// </summary>
        [Theory]
        [InlineData("dir/setup.exe")]
        [InlineData("setup.zip")]
        [InlineData(".exe")]
        public void Apply_RefusesAPackageNameThatIsNotABareExe(string name)
        {
            var error = Assert.Throws<InvalidDataException>(() => OfficialDownloadConfig.Apply(Config(aName: name, weights: "[{\"a\":\"1\"}]"), false));

            Assert.Equal("invalid-package-name", error.Message);
            Assert.Equal("https://earlier.example/setup.exe", SetupInfo.Current.DownLoadURL);
        }

        [Fact]
        public void Apply_WithNoUsableWeight_PicksRoleA()
        {
            // Weights of 0, -1 and a non-number are all unusable, so role a is picked.
            OfficialDownloadConfig.Apply(Config(weights: "[{\"a\":\"0\"},{\"b\":\"-1\"},{\"b\":\"x\"}]"), false);

            Assert.Equal("a", File.ReadAllText(AccountConfig.locationRolePath));
            Assert.Equal("https://cdn.example/web/package/setup-a.exe", SetupInfo.Current.DownLoadURL);
        }

        [Fact]
        public void DownLoadAppConfig_IgnoresAnOversizedConfig()
        {
            // 128 KiB of padding makes the body too large, so it is ignored: DownLoadURL stays and
            // no gray role file is written.
            TestServer.Answer(200, Config().Replace("\"config\"", "\"pad\": \"" + new string(' ', 128 * 1024) + "\", \"config\""));

            AccountConfig.DownLoadAppConfig(false);

            Assert.Equal("https://earlier.example/setup.exe", SetupInfo.Current.DownLoadURL);
            Assert.False(File.Exists(SetupInfo.Current.GrayRoleLocationPath));
        }
    }
}
