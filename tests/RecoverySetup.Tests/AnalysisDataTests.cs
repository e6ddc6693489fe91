/*
 * Tests the event dictionary that AnalysisData.GetAnalysisData builds. It has the event name (en),
 * a shared s value, the channel (c), app data (a), the event params (ep) and user fields (u) taken
 * from SemDic. The private static StandardData block is cleared through reflection before and
 * after each test, so every test builds it from the current SemDic and settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RecoverySetup.Common;
using RecoverySetup.Help;
using Xunit;

namespace RecoverySetup.Tests
{
    public class AnalysisDataTests : IDisposable
    {
        public AnalysisDataTests()
        {
            // Under Mono, System.Management throws on the reader's first access (there is no WMI);
            // later accesses give empty values.
            try { var reader = LocalInfoReader.Instance; } catch (NotImplementedException) { }
            ResetStandardBlock();
        }

        public void Dispose()
        {
            SendNetPowerTools.SemDic = new Dictionary<string, object>();
            SetupInfo.Current.DownloadCdnRole = "";
            ResetStandardBlock();
        }

        /// <summary>
        /// StandardData is private and static. Setting it to null makes the next GetAnalysisData
        /// call build it again.
        /// </summary>
        static void ResetStandardBlock() => typeof(AnalysisData).GetField("StandardData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        static Dictionary<string, object> Event(string state) => AnalysisData.GetAnalysisData("install_progress", new Dictionary<string, object> { { "state", state } });

        [Fact]
        public void GetAnalysisData_BuildsTheEventWithTheCampaignFieldsOfSemDic()
        {
            // Read once from SetupInfo.Current.Platform, whatever an earlier test had set it to.
            AnalysisData.AppChannelName = "Official";
            SendNetPowerTools.SemDic = new Dictionary<string, object>
            {
                { "groupid", new string('g', 600) }, { "KeyWordID", "k-upper" }, { "keywordid", "k-lower" }, { "fName", "Setup_k7.exe" }
            };

            // Two events in a row: s stays the same, totalCount rises by one, and DownloadCdnRole,
            // set only between them, appears as host_ab in the second.
            var first = Event("安装器启动");
            SetupInfo.Current.DownloadCdnRole = "b";
            var second = Event("下载成功");

            Assert.Equal("install_progress", second["en"]);
            Assert.Equal(first["s"], second["s"]);
            Assert.Equal("Official", second["c"]);
            Assert.Equal("win.wonderful.datarecovery", ((Dictionary<string, object>)second["a"])["ad"]);
            var firstParams = (Dictionary<string, object>)first["ep"];
            var secondParams = (Dictionary<string, object>)second["ep"];
            Assert.Equal(("下载成功", "yes"), (secondParams["state"], secondParams["active_tag"]));
            Assert.Equal(int.Parse((string)firstParams["totalCount"]) + 1, int.Parse((string)secondParams["totalCount"]));
            var user = (Dictionary<string, object>)second["u"];
            // A 600-character groupid is cut to 499 characters.
            Assert.Equal(499, ((string)user["groupid"]).Length);
            // When both spellings are present, the lowercase keywordid is the one used for kid.
            Assert.Equal("k-lower", user["kid"]);
            Assert.Equal("Setup_k7.exe", user["fName"]);
            Assert.Equal("b", user["host_ab"]);
        }
    }
}
