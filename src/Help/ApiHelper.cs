/*
 * Small HTTP GET helper. It builds a query string from an object's public properties, sends the
 * request to a base URL and returns the body text. An optional loop retries with a fixed delay.
 * Non-success status codes and transport failures both surface as HttpRequestException.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;

namespace RecoverySetup.Help
{
    public class ApiHelper
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;

        public ApiHelper(string baseUrl)
        {
            _httpClient = new HttpClient();
            _baseUrl = baseUrl;
        }

        public async Task<String> GetApiResponseAsync(string endpoint, Object parameters)
        {
            string requestUri = BuildRequestUrl(endpoint, parameters);

            try
            {
                using (HttpResponseMessage response = await _httpClient.GetAsync(requestUri))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        throw new HttpRequestException($"请求失败: {response.StatusCode}");
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // The rethrown exception keeps only the message text; the original exception is
                // not attached as an inner exception.
                throw new HttpRequestException($"HTTP请求异常: {ex.Message}");
            }
        }
        //重试机制
        public async Task<string> RetryHttpGetAsync(string endpoint, Object parameters, int retryCount)
        {
            // Example: retryCount 3 makes three attempts with a 2-second wait after each failure,
            // then throws; a retryCount of 0 or less throws without trying. Only
            // HttpRequestException is retried, so other exceptions escape at once.
            int currentRetry = 0;

            while (currentRetry < retryCount)
            {
                try
                {
                    return await GetApiResponseAsync(endpoint, parameters);
                }
                catch (HttpRequestException)
                {
                    currentRetry++;
                    Console.WriteLine($"请求失败，重试次数：{currentRetry}");
                    await Task.Delay(2000); // 等待两秒钟
                }
            }

            throw new HttpRequestException($"达到最大重试次数({retryCount})，仍然无法成功获取响应。");
        }
        private string BuildRequestUrl(string endpoint, Object parameters)
        {


            // Example: new { exeName = "a b.exe" } gives "exeName=a%20b.exe". Null property values
            // become empty, and property names are not escaped.
            string queryString = string.Join("&", parameters.GetType().GetProperties()
                .Select(prop => $"{prop.Name}={Uri.EscapeDataString(prop.GetValue(parameters)?.ToString() ?? "")}"));

            // Slashes are trimmed on both sides so exactly one separates the base URL and the
            // endpoint.
            return $"{_baseUrl.TrimEnd('/')}/{endpoint.Trim('/')}?{queryString}";

        }
    }
}
