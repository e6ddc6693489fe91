/*
 * Asks a fixed remote endpoint for download details for an executable name and deserializes the
 * JSON reply into DownloaDataModel.
 */
using System;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using RecoverySetup.Common;

namespace RecoverySetup.Help
{
    public class DowloadHelp
    {
        private static async Task<string> GetDowloadJson(string exeName)
        {
            var baseUrl = "https://sem.camoryapps.example/";
            var endpoint = "pull/record/getDownloadUrl";
            var parameters = new
            {
                exeName = exeName,
            };

            var apiHelper = new ApiHelper(baseUrl);
            var resultJson = await apiHelper.GetApiResponseAsync(endpoint, parameters);
            return resultJson;
        }



        /// <summary>
        /// Blocks the caller until the request finishes. Running the work through Task.Run keeps
        /// the await off the caller's synchronization context. HTTP and parse errors arrive wrapped
        /// in an AggregateException from .Result.
        /// </summary>
        public static DownloaDataModel GetDowloadData(string packageName)
        {
            return Task.Run(async () =>
            {
                var returnJson = await GetDowloadJson(packageName);
                var serializer = new JavaScriptSerializer();
                return serializer.Deserialize<DownloaDataModel>(returnJson);
            }).Result;
        }


    }
}
