/*
 * Tests PostClient. GetSEMInfo fetches the campaign record for a file name from getDownloadLog. It
 * returns the data of a reply whose integer code is 200, asks again while the code is not an
 * integer (five tries in all), and returns null with no retry for any other reply.
 * HttpPostMultipartFormData gzips JSON and sends it as a named multipart part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RecoverySetup.Models;
using Xunit;

namespace RecoverySetup.Tests
{
    public class PostClientTests
    {
        public PostClientTests()
        {
            TestServer.Route("https://sem.apps.example/");
        }

        [Fact]
        public void GetSEMInfo_ReturnsTheDataOfA200Reply()
        {
            TestServer.Answer(200, "{\"code\":200,\"data\":{\"keywordid\":\"k-1\",\"orginUrl\":\"https://landing.example\"}}");

            var data = PostClient.GetSEMInfo("Setup.exe", 0);

            Assert.Equal("k-1", data["keywordid"]);
            Assert.Equal("/pull/record/getDownloadLog?fileName=Setup.exe", TestServer.Requests.Single().PathAndQuery);
        }

        [Fact]
        public void GetSEMInfo_AsksAgainWhileTheReplyHasNoIntCode_FiveTriesInAll()
        {
            // The code here is the string "200", not an int, so all five tries are used and null
            // is returned.
            TestServer.Answer(200, "{\"code\":\"200\"}");

            Assert.Null(PostClient.GetSEMInfo("Setup.exe", 0));
            Assert.Equal(5, TestServer.Requests.Count);
        }

        [Theory]
        [InlineData("{\"code\":500,\"data\":{}}")]
        [InlineData("<html>busy</html>")]
        public void GetSEMInfo_GivesNullWithNoSecondTry(string reply)
        {
            TestServer.Answer(200, reply);

            Assert.Null(PostClient.GetSEMInfo("Setup.exe", 0));
            Assert.Single(TestServer.Requests);
        }

        [Fact]
        public async Task HttpPostMultipartFormData_SendsTheGzipOfTheJsonAsPartBody()
        {
            TestServer.Answer(200, "stored");
            var json = "{\"en\":\"install_progress\",\"ep\":{\"state\":\"下载成功\"}}";

            Assert.Equal("stored", await PostClient.HttpPostMultipartFormData(TestServer.BaseUrl + "api/log/gzip/receive", json, "body"));

            var request = TestServer.Requests.Single();
            // The body is read as ISO-8859-1, which maps each byte to one character, so string
            // indexes match byte offsets. That lets the gzip part be cut from request.Body between
            // its blank line and the next boundary.
            var boundary = request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var raw = Encoding.GetEncoding("ISO-8859-1").GetString(request.Body);
            var disposition = raw.IndexOf("Content-Disposition: form-data; name=body", StringComparison.Ordinal);
            Assert.True(disposition >= 0);
            var start = raw.IndexOf("\r\n\r\n", disposition, StringComparison.Ordinal) + 4;
            var end = raw.IndexOf("\r\n--" + boundary, start, StringComparison.Ordinal);
            using (var gzip = new GZipStream(new MemoryStream(request.Body, start, end - start), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                // The part inflates to the exact UTF-8 JSON, Chinese text included.
                Assert.Equal(json, reader.ReadToEnd());
            }
        }
    }
}
