/*
 * Builds analytics event payloads. Each event carries a cached block of user, app, device and geo
 * fields, plus a per-process session id, the event name, a Unix timestamp and the caller's
 * parameters. GetStandardData builds that block once from LocalInfoReader host details and the
 * campaign fields in SendNetPowerTools.SemDic. On every call after that, AddUserKid refreshes the
 * user sub-block with newer values. Helpers clip values to at most 500 characters, hash strings
 * with MD5 and turn version strings into file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RecoverySetup.Models;

namespace RecoverySetup.Help
{
    class AnalysisData
    {
        /// <summary>
        /// These static initializers run when the class is first used, so SetupInfo.Current must be
        /// available by then.
        /// </summary>
        static string AppName = Common.SetupInfo.Current.PackageName;
        static string AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Counts GetAnalysisData calls in this process; the first event reports 1.
        /// </summary>
        static int TotalEventCount = 0;//所有事件总数
                                       //获取当前的session 标识
        static string SessionID = Guid.NewGuid().ToString();


        /// <summary>
        /// Enum name of the platform, reused as the channel in "c", "ns" and "fa" and in version
        /// file names.
        /// </summary>
        public static string AppChannelName = Common.SetupInfo.Current.Platform.ToString();

        /// <summary>
        /// Built lazily on the first GetStandardData call and reused afterwards; only its "u" entry
        /// is updated later.
        /// </summary>
        static Dictionary<string, object> StandardData;


  
     
        /// <summary>
        /// Mutates eventParams by adding "active_tag" and "totalCount", so a dictionary that
        /// already has either key makes Add throw ArgumentException, and a null one throws
        /// NullReferenceException.
        /// </summary>
        public static Dictionary<string, object> GetAnalysisData(string eventName, Dictionary<string, object> eventParams)
        {
            TotalEventCount++;

            eventParams.Add("active_tag", "yes");
            eventParams.Add("totalCount", TotalEventCount.ToString());


            // Copies the top level of the standard block so per-event keys stay out of the cached
            // dictionary; the nested dictionaries are shared, not copied.
            var dic = new Dictionary<string, object>(GetStandardData()) {
                { "s", SessionID},
                { "en", eventName},
            };
            // DateTimeOffset carries the local offset, so the Unix seconds equal those of the
            // current UTC instant.
            long et = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();


            dic.Add("et", et);
            dic.Add("ep", eventParams);

            return dic;
        }
        //获取常规参数
        /// <summary>
        /// 1. ID、md5校验
        /// 2. 用户信息
        /// 3. App信息
        /// 4. 设备信息数据
        /// </summary>
        private static Dictionary<string, object> GetStandardData()
        {
            if (StandardData == null)
            {
                // "id" is the MAC address followed by the app name, each character narrowed to one
                // byte and then Base64-encoded; characters above 255 lose their high byte.
                StandardData = new Dictionary<string, object>
                    {
                        { "u", GetUserInfoData() },
                        { "a", GetAppInfoData() },
                        { "d", GetDeviceInfoData() },
                        { "id", Convert.ToBase64String((LocalInfoReader.Instance.MACAddress + AppName).Select(v => (byte)v).ToArray()) },
                        { "c", AppChannelName },
                        { "g" , GetGeoInfoData()}
                    };
            }


            // Runs on every call, not only the first, so campaign data that arrives after the
            // block was built can still reach later events.
            AddUserKid();
            return StandardData;
        }


        /// <summary>
        /// 获取APP信息
        /// </summary>
        private static Dictionary<string, object> GetAppInfoData()
        {
            // Both "av" and "vc" carry the assembly version, "ns" and "fa" carry the channel, and
            // "sm" is the MD5 hex of the app name.
            var dic = new Dictionary<string, object>();
            try
            {
                dic.Add("ad", AppName);
                dic.Add("av", AppVersion);
                dic.Add("vc", AppVersion);
                dic.Add("ns", AppChannelName);
                dic.Add("fa", AppChannelName);
                dic.Add("g", "true");
                dic.Add("sm", GetMD5WithString(AppName));
                return dic;
            }
            catch (Exception)
            {
                return dic;
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        private static Dictionary<string, object> GetUserInfoData()
        {
            // Copies the listed campaign keys from SemDic as they exist when the block is built;
            // key matching is case-sensitive. On any exception it returns only "ip" and "v".
            try
            {
                var data = new Dictionary<string, object>();
                data.Add("ip", LocalInfoReader.Instance.IPAddress);




                if (SendNetPowerTools.SemDic != null && SendNetPowerTools.SemDic.Keys.Count > 0)
                {

                    if (SendNetPowerTools.SemDic.ContainsKey("groupid"))
                    {
                        data.Add("groupid", ClipStringToShort(SendNetPowerTools.SemDic["groupid"]));
                    }
                    if (SendNetPowerTools.SemDic.ContainsKey("planid"))
                    {
                        data.Add("planid", ClipStringToShort(SendNetPowerTools.SemDic["planid"]));
                    }
                    if (SendNetPowerTools.SemDic.ContainsKey("keywordid"))
                    {
                        data.Add("keywordid", ClipStringToShort(SendNetPowerTools.SemDic["keywordid"]));
                    }
                    if (SendNetPowerTools.SemDic.ContainsKey("y_adid"))
                    {
                        data.Add("y_adid", ClipStringToShort(SendNetPowerTools.SemDic["y_adid"]));
                    }
                    if (SendNetPowerTools.SemDic.ContainsKey("yclid"))
                    {
                        data.Add("yclid", ClipStringToShort(SendNetPowerTools.SemDic["yclid"]));
                    }
                    if (SendNetPowerTools.SemDic.ContainsKey("fName"))
                    {
                        data.Add("fName", ClipStringToShort(SendNetPowerTools.SemDic["fName"]));
                    }


                }
                data.Add("v", "false");
                return data;
            }
            catch (Exception)
            {
                return new Dictionary<string, object>
                {
                    { "ip", LocalInfoReader.Instance.IPAddress },
                    { "v", "false" },
                };
            }
        }


        /// <summary>
        /// 获取设备信息
        /// </summary>
        private static Dictionary<string, object> GetDeviceInfoData()
        {
            // Because this runs only when the standard block is first built, "fi" and "lu" both
            // hold that same moment.
            long et = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            var dic = new Dictionary<string, object>();
            // The same MAC address fills "d", "o" and "w".
            dic.Add("d", LocalInfoReader.Instance.MACAddress);
            dic.Add("o", LocalInfoReader.Instance.MACAddress);
            dic.Add("w", LocalInfoReader.Instance.MACAddress);
            dic.Add("c", LocalInfoReader.Instance.Category);
            dic.Add("os", LocalInfoReader.Instance.OS);
            dic.Add("ov", LocalInfoReader.Instance.OSVersion);
            dic.Add("lg", LocalInfoReader.Instance.Language);
            dic.Add("db", LocalInfoReader.Instance.DeviceBrand);
            dic.Add("dm", LocalInfoReader.Instance.DeviceModels);
            dic.Add("pm", LocalInfoReader.Instance.PhysicalMemory);
            dic.Add("sh", LocalInfoReader.Instance.ScreenHeight);
            dic.Add("sw", LocalInfoReader.Instance.ScreenWidth);
            dic.Add("s", "2");
            dic.Add("fi", et);
            dic.Add("lu", et);
            dic.Add("biosUuid", LocalInfoReader.Instance.Uuid);
            dic.Add("cpuId", LocalInfoReader.Instance.CpuId);
            dic.Add("machineGuid", LocalInfoReader.Instance.MachineGUID);
            return dic;
        }



        /// <summary>
        /// Time zone and country from the host, keyed "z" and "c".
        /// </summary>
        private static Dictionary<string, object> GetGeoInfoData()
        {
            var GeoInfo = new Dictionary<string, object> {
                { "z", LocalInfoReader.Instance.TimeZone},

                { "c", LocalInfoReader.Instance.Country },
            };

            return GeoInfo;
        }


        /// <summary>
        /// Refreshes the cached user block. "kid" is set once and then kept, while the other
        /// campaign fields and host values are overwritten on every call, so later SemDic contents
        /// win. Any exception is swallowed, including the one raised when StandardData is still null
        /// because GetStandardData has not run yet.
        /// </summary>
        public static void AddUserKid()
        {
            try
            {
                StandardData.TryGetValue("u", out object u_value);
                var userData = (Dictionary<string, object>)u_value;

               
                // "kid" is taken from the first key found among keywordId, keywordid and
                // KeyWordID. The campaign fields below are also refreshed only inside this branch,
                // so once "kid" exists, later SemDic changes no longer reach them. If none of the
                // three keys exists, "kid" stays absent and the whole branch repeats on the next
                // call.
                if (!userData.ContainsKey("kid"))
                {

                    if (SendNetPowerTools.SemDic != null && SendNetPowerTools.SemDic.Keys.Count > 0)
                    {

                        if (SendNetPowerTools.SemDic.ContainsKey("keywordId"))
                        {
                            userData.Add("kid", ClipStringToShort(SendNetPowerTools.SemDic["keywordId"]));
                        }
                        else if (SendNetPowerTools.SemDic.ContainsKey("keywordid"))
                        {
                            userData.Add("kid", ClipStringToShort(SendNetPowerTools.SemDic["keywordid"]));
                        }
                        else if (SendNetPowerTools.SemDic.ContainsKey("KeyWordID"))
                        {
                            userData.Add("kid", ClipStringToShort(SendNetPowerTools.SemDic["KeyWordID"]));
                        }

                        if (SendNetPowerTools.SemDic.ContainsKey("groupid"))
                        {
                            userData["groupid"] = ClipStringToShort(SendNetPowerTools.SemDic["groupid"]);
                        }
                        if (SendNetPowerTools.SemDic.ContainsKey("planid"))
                        {
                            userData["planid"] = ClipStringToShort(SendNetPowerTools.SemDic["planid"]);
                        }
                        if (SendNetPowerTools.SemDic.ContainsKey("keywordid"))
                        {
                            userData["keywordid"] = ClipStringToShort(SendNetPowerTools.SemDic["keywordid"]);
                        }
                        if (SendNetPowerTools.SemDic.ContainsKey("y_adid"))
                        {
                            userData["y_adid"] = ClipStringToShort(SendNetPowerTools.SemDic["y_adid"]);
                        }
                        if (SendNetPowerTools.SemDic.ContainsKey("yclid"))
                        {
                            userData["yclid"] = ClipStringToShort(SendNetPowerTools.SemDic["yclid"]);
                        }
                        if (SendNetPowerTools.SemDic.ContainsKey("fName"))
                        {
                            userData["fName"] = ClipStringToShort(SendNetPowerTools.SemDic["fName"]);
                        }


                    }

                    
                }
                // Host values are upserted on every call whether or not "kid" exists; empty values
                // are skipped, so an earlier value is kept.
                UpsertUserInfo(userData, "host_ab", Common.SetupInfo.Current.DownloadCdnRole);
                UpsertUserInfo(userData, "host_fail", Common.SetupInfo.Current.BunnyHostResult);


                // Removing and re-adding "u" stores back the same dictionary object that was
                // already changed in place.
                StandardData.Remove("u");
                StandardData.Add("u", userData);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Adds or replaces key with the clipped value, and does nothing for a null or empty value.
        /// </summary>
        private static void UpsertUserInfo(Dictionary<string, object> data, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            if (data.ContainsKey(key))
            {
                data[key] = ClipStringToShort(value);
                return;
            }
            data.Add(key, ClipStringToShort(value));

        }



        //通过字符串获取md5值
        public static string GetMD5WithString(string source)
        {
            // Each hash byte becomes two lowercase hex digits, giving 32 characters for MD5's 16
            // bytes, so the final PadLeft does not change the length. A null source throws.
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var s = System.Text.Encoding.UTF8.GetBytes(source);
            var bytes = md5.ComputeHash(s, 0, s.Length);
            md5.Clear();
            string hex = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex += System.Convert.ToString(bytes[i], 16).PadLeft(2, '0');
            }
            hex = hex.PadLeft(32, '0');
            return hex;
        }



        /// <summary>
        /// Example: "1.2.3" on the Official channel gives "1-2-3-Official.vid". Leading empty
        /// segments are dropped, and a null versionCode throws inside the try and yields
        /// "source.vid".
        /// </summary>
        public static string ChnageChannelVersionCode(string versionCode)
        {
            try
            {
                var code = "";
                var list = new List<string>(versionCode.Split('.'));
                foreach (var temp in list)
                {
                    if (String.IsNullOrEmpty(code))
                    {
                        code = temp;
                    }
                    else
                    {
                        code += "-" + temp;
                    }
                }
                code += "-" + AppChannelName;
                return code + ".vid";
            }
            catch (Exception)
            {
                return "source.vid";
            }
        }



        /// <summary>
        /// Converts any object to a string: null or empty gives "", a string of up to 500
        /// characters is returned unchanged, and a longer one is cut to its first 499 characters.
        /// </summary>
        public static string ClipStringToShort(object msg)
        {
            try
            {
                var msString = msg?.ToString();
                if (!string.IsNullOrEmpty(msString))
                {
                    if (msString.Length > 500)
                    {
                        return msString.Substring(0, 499);
                    }
                    else
                    {
                        return msString;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
