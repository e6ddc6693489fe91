/*
 * Tests ApiHelper's GET calls. The properties of an anonymous object become the URL query. A
 * failing status throws HttpRequestException. RetryHttpGetAsync makes as many attempts as its
 * count and then throws.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RecoverySetup.Help;
using Xunit;

namespace RecoverySetup.Tests
{
    public class ApiHelperTests
    {
        [Fact]
        public async Task GetApiResponseAsync_SendsTheParametersAsQuery()
        {
            TestServer.Answer(200, "{\"succ\":true}");

            var json = await new ApiHelper(TestServer.BaseUrl).GetApiResponseAsync("/pull/record/getDownloadUrl/", new { exeName = "Data Recovery.exe" });

            Assert.Equal("{\"succ\":true}", json);
            // The trailing slash of the path is dropped and the space is sent as %20.
            Assert.Equal("/pull/record/getDownloadUrl?exeName=Data%20Recovery.exe", TestServer.Requests.Single().PathAndQuery);
        }

        [Fact]
        public async Task AFailingStatus_IsAnHttpRequestException_AndRetryGivesUpAfterItsCount()
        {
            TestServer.Answer(503, "down");
            var helper = new ApiHelper(TestServer.BaseUrl);

            await Assert.ThrowsAsync<HttpRequestException>(() => helper.GetApiResponseAsync("pull/record/getDownloadUrl", new { exeName = "a.exe" }));
            // Answer starts a new request log, so the two requests counted below are both from the
            // retry.
            TestServer.Answer(503, "down");
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => helper.RetryHttpGetAsync("pull/record/getDownloadUrl", new { exeName = "a.exe" }, 2));

            Assert.Contains("(2)", error.Message);
            Assert.Equal(2, TestServer.Requests.Count);
        }
    }
}
