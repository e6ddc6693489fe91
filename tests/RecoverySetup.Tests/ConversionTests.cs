/*
 * Tests how PostClient reports conversions. By default it posts to Baidu OCPC with the token that
 * BDConfig lists for the landing page's host. On QH360SEM it posts a signed event to 360 with the
 * click id from SemDic, using the sign and secret that QH360Config lists for that host.
 * configPostPreporty saves the token, or the 360 sign and secret, under the account folder.
 * SemDic, SetupInfo's config fields and PostClient's private static token are all shared, so the
 * constructor and Dispose reset them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using RecoverySetup.Common;
using RecoverySetup.Help;
using RecoverySetup.Models;
using Xunit;

namespace RecoverySetup.Tests
{
    public class ConversionTests : IDisposable
    {
        const string Landing = "https://landing.example/p?plan=7";

        public ConversionTests()
        {
            // Both conversion endpoints are sent to TestServer, which answers every request with
            // reply-body.
            TestServer.Route("https://ocpc.baidu.com/", "https://convert.dop.360.cn/");
            TestServer.Answer(200, "reply-body");
            // orginUrl is the landing page whose host selects the config entry. qhclickid is the
            // click id the 360 event carries.
            SendNetPowerTools.SemDic = new Dictionary<string, object> { { "orginUrl", Landing }, { "qhclickid", "qh-42" } };
            SetToken("");
        }

        public void Dispose()
        {
            SetupInfo.Current.Init(s => { s.Platform = PublishPlatform.Official; s.config_dic = null; s.config_token = s.config_sign = s.config_secret = ""; });
            SendNetPowerTools.SemDic = new Dictionary<string, object>();
            SetToken("");
        }

        /// <summary>
        /// PostClient.token is private and static, so it is cleared through reflection to keep one
        /// test's token out of the next.
        /// </summary>
        static void SetToken(string value) => typeof(PostClient).GetField("token", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        static string AccountFile(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SetupInfo.Current.AccountFolder, name);

        [Fact]
        public void SendEventToBaidu_PostsTheTokenPickedByTheLandingUrl()
        {
            SetupInfo.Current.Init(s =>
            {
                s.config_token = "token-default";
                s.config_dic = new Dictionary<string, object>
                {
                    { "BDConfig", new Dictionary<string, object> { { "other.example", "token-other" }, { "landing.example", "token-landing" } } }
                };
            });

            // The host landing.example matches a BDConfig key, so token-landing is used instead of
            // token-default or the other.example token.
            var reply = PostClient.SendEventToBaidu("https://landing.example/p?bd_vid=1", BDConvertType.Install);

            Assert.Equal("reply-body", reply);
            var body = JObject.Parse(TestServer.Requests.Single().Text);
            Assert.Equal("token-landing", (string)body["token"]);
            Assert.Equal("https://landing.example/p?bd_vid=1", (string)body["conversionTypes"][0]["logidUrl"]);
            Assert.Equal((int)BDConvertType.Install, (int)body["conversionTypes"][0]["newType"]);
        }

        [Fact]
        public void SendEventToBaidu_On360_PostsTheSignedEventForTheClickId()
        {
            SetupInfo.Current.Init(s =>
            {
                s.Platform = PublishPlatform.QH360SEM;
                s.config_dic = new Dictionary<string, object>
                {
                    { "QH360Config", new Dictionary<string, object> { { "landing.example", new Dictionary<string, object> { { "sign", "app-key" }, { "secret", "app-secret" } } } } }
                };
            });

            // SetTokenOrSign looks up the orginUrl host in QH360Config and puts its sign into
            // config_sign. The send below then gets its click id from SemDic, not from its empty
            // URL argument.
            PostClient.SetTokenOrSign();
            PostClient.SendEventToBaidu("", BDConvertType.ValidUser);

            Assert.Equal("app-key", SetupInfo.Current.config_sign);
            var request = TestServer.Requests.Single();
            var detail = JObject.Parse(request.Text)["data"]["data_detail"];
            Assert.Equal("qh-42", (string)detail["qhclickid"]);
            // BDConvertType.ValidUser is sent to 360 as the ADVISORY_BUTTON event.
            Assert.Equal("ADVISORY_BUTTON", (string)detail["event"]);
            Assert.Equal("app-key", request.Headers["App-Key"]);
            // App-Sign is the lowercase hex MD5 of the secret followed by the exact request body.
            var md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("app-secret" + request.Text));
            Assert.Equal(string.Concat(md5.Select(b => b.ToString("x2"))), request.Headers["App-Sign"]);
        }

        [Fact]
        public void ConfigPostPreporty_WritesTheTokenOrThe360SignUnderTheAccountFolder()
        {
            SetupInfo.Current.Init(s => s.config_token = "token-saved");
            PostClient.configPostPreporty();
            Assert.Equal("token-saved", File.ReadAllText(AccountFile("token.vid")));

            // The secret holds a backslash and quotes, so reading it back proves QH360.vid is
            // written as properly escaped JSON.
            SetupInfo.Current.Init(s => { s.Platform = PublishPlatform.QH360SEM; s.config_sign = "app-key"; s.config_secret = "app\\secret \"2\""; });
            PostClient.configPostPreporty();
            var saved = JObject.Parse(File.ReadAllText(AccountFile("QH360.vid")));
            Assert.Equal("app-key", (string)saved["sign"]);
            Assert.Equal("app\\secret \"2\"", (string)saved["secret"]);
        }
    }
}
