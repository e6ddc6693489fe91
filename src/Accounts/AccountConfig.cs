/*
 * Downloads the account config JSON into SetupInfo.Current.config_dic and turns its A/B weights
 * and version table into the package download URL. AccountConfig fetches the file to
 * AccountLocationPath, parses it with JavaScriptSerializer, then calls PostClient.SetTokenOrSign
 * and, on the instance path, SureDelegate. InstallVersion takes a role either from the file cached
 * at AccountConfig.locationRolePath or by a weighted random pick. GetDownLoadURL then writes the
 * URL, fallback URL and host fields into SetupInfo.Current, and SaveDownloadHostTrace records them
 * in three text files. Download, parse and URL-building steps catch their own exceptions, so a
 * failure returns quietly (or false) instead of propagating.
 */
using RecoverySetup.Common;
using RecoverySetup.Models;
using RecoverySetup.Until;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace RecoverySetup.Accounts
{
    /// <summary>
    /// Holds the instance download path, which ends in SureDelegate, and static helpers that share
    /// the same SetupInfo.Current paths.
    /// </summary>
    public class AccountConfig
    {
        public delegate void AccountConfigDelegate();
        /// <summary>
        /// Fired only by downLoadOver after a parse succeeds; CompletDownConfigFile never invokes
        /// it.
        /// </summary>
        public AccountConfigDelegate SureDelegate { get; set; }

        /// <summary>
        /// Both static fields are computed once, when the type is first touched, from
        /// SetupInfo.Current at that moment, so later changes to GrayRoleFileName or
        /// Role_OutermostFolder are not seen; a null file name becomes empty.
        /// </summary>
        public static string SaveRoleFileName = SetupInfo.Current.GrayRoleFileName ?? "";
        public static string locationRolePath = Utils.CreatUserRoleFilePath(SaveRoleFileName, SetupInfo.Current.Role_OutermostFolder);

        public void DownLoadAccountConfig()
        {
            // Writes to AccountLocationPath, the same path downLoadOver reads back.
            DownloadFile(SetupInfo.Current.url, SetupInfo.Current.AccountLocationPath);
        }

        //下载账户配置文件
        public void DownloadFile(string url, string locationPath)
        {
            try
            {
                // No timeout is set here, so HttpWebRequest's defaults apply.
                var request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (Stream fileStream = new FileStream(locationPath, FileMode.Create))
                {
                    // FileMode.Create truncates any earlier file, so a failed copy can leave a
                    // partial file behind.
                    byte[] buffer = new byte[2048];
                    // The whole response is copied to the file before the config is parsed.
                    for (int length = responseStream.Read(buffer, 0, buffer.Length); length > 0; length = responseStream.Read(buffer, 0, buffer.Length))
                    {
                        fileStream.Write(buffer, 0, length);
                    }
                    fileStream.Close();
                    responseStream.Close();
                }
                // Reached only when the request and copy finished without throwing; any earlier
                // exception skips parsing and SureDelegate.
                downLoadOver();
            }
            catch (Exception ex)
            {
            }

        }

        public void downLoadOver()
        {
            try
            {
                // Reads AccountLocationPath, not the locationPath argument, so parsing matches
                // DownloadFile only when both paths are the same.
                if (File.Exists(SetupInfo.Current.AccountLocationPath))
                {
                    var json = File.ReadAllText(SetupInfo.Current.AccountLocationPath, Encoding.UTF8);

                    Dictionary<string, object> dict = JsonToDictionary(json);
                    SetupInfo.Current.config_dic = dict;
                    // Runs after config_dic already holds the new dictionary.
                    PostClient.SetTokenOrSign();

                    if (SureDelegate != null)
                    {
                        SureDelegate?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public Dictionary<string, object> JsonToDictionary(string jsonData)
        {
            var serializer = new JavaScriptSerializer();
            try
            {
                // JavaScriptSerializer maps JSON objects to Dictionary<string, object> and arrays
                // to ArrayList, which the casts in SaveConfigFile rely on.
                return serializer.Deserialize<Dictionary<string, object>>(jsonData);
            }
            catch (Exception ex)
            {
                // Rethrows with only the message, so the caller's catch in downLoadOver ends the
                // load without firing SureDelegate.
                throw new Exception(ex.Message);
            }
        }


        //获取account配置文件
        public static void DownLoadAppConfig(bool isGetDownLoad = false)
        {
            // Load returns at once unless the platform is Official.
            OfficialDownloadConfig.Load(isGetDownLoad);
        }

        //是否下载配置文件成功
        public static bool CompletDownConfigFile()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(SetupInfo.Current.url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (Stream fileStream = new FileStream(SetupInfo.Current.AccountLocationPath, FileMode.Create))
                {
                    byte[] buffer = new byte[2048];
                    for (int length = responseStream.Read(buffer, 0, buffer.Length); length > 0; length = responseStream.Read(buffer, 0, buffer.Length))
                    {
                        fileStream.Write(buffer, 0, length);
                    }
                    fileStream.Close();
                    responseStream.Close();
                }

                // Same steps as DownloadFile plus downLoadOver, but the outcome is reported as a
                // bool and SureDelegate is not fired.
                if (File.Exists(SetupInfo.Current.AccountLocationPath))
                {
                    var json = File.ReadAllText(SetupInfo.Current.AccountLocationPath, Encoding.UTF8);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, object> dict = serializer.Deserialize<Dictionary<string, object>>(json);

                    SetupInfo.Current.config_dic = dict;
                    PostClient.SetTokenOrSign();
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Resolves the gray role and the package URL, storing every result in SetupInfo.Current.
    /// </summary>
    public class InstallVersion
    {
        /// <summary>
        /// One shared Random for all weighted picks.
        /// </summary>
        private static Random random = new Random();//随机数全局静态

        /// <summary>
        /// Example: ruleStr "c" with {c:"2.1", c-name:"setup.exe", c-host:"H/"} sets
        /// ConfigCurrentVersion "2.1", trims the host to "H" and sets DownLoadURL to
        /// "H/web/package/setup.exe", while the fallback stays on the fixed default host.
        /// </summary>
        public static void GetDownLoadURL(Dictionary<string, string> versionDic, string ruleStr, bool isGetDownLoad)
        {
            try
            {
                string versionStr = "";
                foreach (var keyStr in versionDic.Keys)
                {
                    if (!keyStr.Contains("url"))
                    {
                        if (versionStr.Length == 0)
                        {
                            versionStr = versionDic[keyStr];
                        }
                        else
                        {
                            versionStr = versionStr + "-" + versionDic[keyStr];
                        } 
                    }
                }

                // Only one-character roles set ConfigCurrentVersion here; a missing key throws,
                // and the catch below ends the method before any URL is set.
                if (!string.IsNullOrEmpty(ruleStr) && ruleStr.Length < 2)
                {
                    SetupInfo.Current.ConfigCurrentVersion = versionDic[ruleStr];
                }

                var nameRuleName = ruleStr + "-name";

                // Without a non-blank "<role>-name" entry the method returns before touching any
                // download field.
                if (!versionDic.ContainsKey(nameRuleName) || string.IsNullOrWhiteSpace(versionDic[nameRuleName]))
                {
                    return;
                }

                var fileName = versionDic[nameRuleName];
                // This fixed-host URL is both the default download URL and the fallback.
                var aliUrlStr = ConstructDownloadUrl("https://packages.vendor.example", fileName);
                var hostRuleName = ruleStr + "-host";
                var hostRuleStr = versionDic.ContainsKey(hostRuleName)
                    ? versionDic[hostRuleName]
                    : "";
                var downloadUrlStr = aliUrlStr;

                // Resets every host and fallback field before the host check, so values from an
                // earlier resolve never carry over.
                SetupInfo.Current.DownloadCdnRole = ruleStr;
                SetupInfo.Current.ConfigRole = ruleStr;
                SetupInfo.Current.DownLoadFallbackURL = aliUrlStr;
                SetupInfo.Current.DownloadCdnHost = "";
                SetupInfo.Current.IsBunnyDownloadRole = false;
                SetupInfo.Current.HasFallbackToAliyun = false;
                SetupInfo.Current.BunnyFirstDownloadReported = false;
                SetupInfo.Current.BunnyHostResult = "";

                // A blank or missing "<role>-host" leaves the default-host URL in place and
                // IsBunnyDownloadRole false.
                if (!string.IsNullOrWhiteSpace(hostRuleStr))
                {
                    hostRuleStr = hostRuleStr.TrimEnd('/', '\\');
                    downloadUrlStr = ConstructDownloadUrl(hostRuleStr, fileName);
                    SetupInfo.Current.DownloadCdnHost = hostRuleStr;
                    SetupInfo.Current.IsBunnyDownloadRole = !IsAliyunHost(hostRuleStr);
                }

                SetupInfo.Current.DownLoadURL = downloadUrlStr;
                SaveDownloadHostTrace("resolve_url", downloadUrlStr);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Overwrites host_ab.txt with the role, host_fail.txt with BunnyHostResult, and
        /// download_host.txt with a key=value trace, all under Role_OutermostFolder.
        /// </summary>
        public static void SaveDownloadHostTrace(string state = "", string message = "")
        {
            try
            {
                var basePath = SetupInfo.Current.Role_OutermostFolder;
                File.WriteAllText(
                    Utils.CreatUserRoleFilePath("host_ab.txt", basePath),
                    SetupInfo.Current.DownloadCdnRole ?? "",
                    Encoding.UTF8);
                File.WriteAllText(
                    Utils.CreatUserRoleFilePath("host_fail.txt", basePath),
                    SetupInfo.Current.BunnyHostResult ?? "",
                    Encoding.UTF8);

                var actualUrl = SetupInfo.Current.DownLoadURL ?? "";
                var actualHost = GetUrlHost(actualUrl);
                var fallbackHost = GetUrlHost(SetupInfo.Current.DownLoadFallbackURL);
                var configuredHost = SetupInfo.Current.DownloadCdnHost ?? "";
                // The fallback flag wins; otherwise an empty configured host means the default
                // host was used, and any other value means the role's own host.
                var source = SetupInfo.Current.HasFallbackToAliyun
                    ? "aliyun_fallback"
                    : string.IsNullOrEmpty(configuredHost)
                        ? "aliyun_default"
                        : "role_host";

                var trace =
                    $"time={DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}{Environment.NewLine}" +
                    $"state={state}{Environment.NewLine}" +
                    $"message={message}{Environment.NewLine}" +
                    $"role={SetupInfo.Current.DownloadCdnRole}{Environment.NewLine}" +
                    $"source={source}{Environment.NewLine}" +
                    $"configured_host={configuredHost}{Environment.NewLine}" +
                    $"actual_download_host={actualHost}{Environment.NewLine}" +
                    $"actual_download_url={actualUrl}{Environment.NewLine}" +
                    $"fallback_host={fallbackHost}{Environment.NewLine}" +
                    $"fallback_url={SetupInfo.Current.DownLoadFallbackURL}{Environment.NewLine}" +
                    $"has_fallback_to_aliyun={SetupInfo.Current.HasFallbackToAliyun}{Environment.NewLine}" +
                    $"host_first_result={SetupInfo.Current.BunnyHostResult}{Environment.NewLine}";

                File.WriteAllText(
                    Utils.CreatUserRoleFilePath("download_host.txt", basePath),
                    trace,
                    Encoding.UTF8);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns "" for blank or non-absolute input, so the trace never fails on a bad URL.
        /// </summary>
        private static string GetUrlHost(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return uri.Host;
            }

            return "";
        }

        /// <summary>
        /// Example: host "H/" gives "H/web/package/f", host "H/web/package" gives
        /// "H/web/package/f", and an empty host gives Package_Start_Link + "f"; a leading '/' on
        /// the file name is always dropped.
        /// </summary>
        private static string ConstructDownloadUrl(string host, string fileName)
        {
            var normalizedFileName = (fileName ?? "").TrimStart('/');
            var normalizedHost = (host ?? "").Trim();
            if (string.IsNullOrEmpty(normalizedHost))
            {
                return SetupInfo.Current.Package_Start_Link + normalizedFileName;
            }

            normalizedHost = normalizedHost.TrimEnd('/');
            if (normalizedHost.EndsWith("/web/package", StringComparison.OrdinalIgnoreCase))
            {
                return normalizedHost + "/" + normalizedFileName;
            }

            return normalizedHost + "/web/package/" + normalizedFileName;
        }

        /// <summary>
        /// A blank host counts as the default host; otherwise the parsed host names are compared
        /// without case.
        /// </summary>
        private static bool IsAliyunHost(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return true;
            }

            if (Uri.TryCreate(host, UriKind.Absolute, out Uri hostUri)
                && Uri.TryCreate("https://packages.vendor.example", UriKind.Absolute, out Uri aliyunUri))
            {
                return string.Equals(hostUri.Host, aliyunUri.Host, StringComparison.OrdinalIgnoreCase);
            }

            // Reached only when the host string does not parse as an absolute URI, and falls back
            // to a substring match.
            return host.IndexOf("https://packages.vendor.example", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        //保存配置文件
        public static void SaveConfigFile(Dictionary<string, object> dict, bool isGetDownLoad = false)
        {
            // Requires a "config" object that contains an "isOpen" key; the key's value is not
            // read.
            try
            {
                var versionStr = "a";
                if (dict.ContainsKey("config"))
                {
                    Dictionary<string, object> config_dic = dict["config"] as Dictionary<string, object>;
                    if (config_dic.ContainsKey("isOpen"))
                    {
                        // A cached role, even one never computed here, is reused as is, so a user
                        // keeps the same role across runs.
                        if (File.Exists(AccountConfig.locationRolePath))
                        {
                            //读取本地缓存的传输灰度标识： a 或者 c
                            versionStr = File.ReadAllText(AccountConfig.locationRolePath, Encoding.UTF8);
                        }
                        else
                        {
                            //计算出传输灰度标识：a 或者 c
                            ArrayList abArray = (ArrayList)config_dic["ab_config"];
                            List<Dictionary<string, string>> abConfigs = new List<Dictionary<string, string>>();

                            foreach (var item in abArray)
                            {
                                // Each weight entry becomes string-to-string, and its first
                                // key/value pair is what configRoleTraffic uses.
                                var eachDic = (item as Dictionary<string, object>).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString());
                                abConfigs.Add(eachDic);
                            }

                            versionStr = configRoleTraffic(abConfigs, true);
                        }

                        //存储传输灰度标识
                        Utils.TxtFileOverwrite(AccountConfig.locationRolePath, versionStr);
                        //根据传输灰度标识和后台给的版本信息组成下载地址
                        GetDownLoadURL((config_dic["version"] as Dictionary<string, object>).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString()), versionStr, isGetDownLoad); //进行下载文件名拼接
                        // Set after GetDownLoadURL, so it overrides the ConfigRole assigned there
                        // even when that method returned early.
                        SetupInfo.Current.ConfigRole = versionStr;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        //传输百分比
        public static string configRoleTraffic(List<Dictionary<string, string>> ab_config, bool isDownLinkRule = false)
        {
            // Falls back to "a" on null or empty input, on no match, or on any exception.
            string versionStr = "a";
            try
            {
                //计算两个版本号传输的百分比和 传输百分比转换为权重
                if (ab_config != null && ab_config.Count > 0)
                {
                    // Weights are percentages rounded to whole numbers: "0.9" and "0.1" give 90
                    // and 10, a total of 100.
                    var versionPercent = 0;
                    foreach (var configDic in ab_config)
                    {
                        var rolePercentValue = StrToFloat(configDic.First().Value, isDownLinkRule) * 100;
                        var rolePercent = (int)System.Math.Round(rolePercentValue, 0);
                        versionPercent = versionPercent + rolePercent;
                    }

                    // With a total of 100 this yields 0..99. A total of 0 yields 0, which no
                    // running sum exceeds, so the result is "a". A negative total makes Next
                    // throw, which is caught, so the result is also "a".
                    int nextInt = random.Next(0, versionPercent);//得到一个随机位置

                    var runningPercent = 0;
                    foreach (var configDic in ab_config)
                    {
                        var rolePercentValue = StrToFloat(configDic.First().Value, isDownLinkRule) * 100;
                        var rolePercent = (int)System.Math.Round(rolePercentValue, 0);
                        runningPercent = runningPercent + rolePercent;
                        // With 90/10, picks 0..89 land on the first role and 90..99 on the second,
                        // so each role's chance matches its share of the total.
                        if (runningPercent > nextInt)
                        {
                            versionStr = configDic.First().Key;//最终配置文件
                            return versionStr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return versionStr;
        }

        //百分比转换float
        public static float StrToFloat(object FloatString, bool isDownLinkRule = false)
        {
            if (FloatString != null)
            {
                // Parses with zh-CN number formatting, thousands separators allowed; null or
                // unparsable input counts as 0, so that entry gets no share.
                if (float.TryParse(FloatString.ToString(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.GetCultureInfo("zh-CN"), out var value))
                {
                    return value;
                }

            }

            return 0.0f;
        }

    }
}
