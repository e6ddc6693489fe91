/*
 * Talks to remote services over HTTP. It fetches per-file records as dictionaries from lantanexAPI
 * or semAPI, posts conversion events either with a token to baiduAPI or with an MD5 signature to
 * QHApi, and uploads gzip-compressed JSON as multipart form data to WMAPI. The token, sign and
 * secret are read from SetupInfo.Current, where SetTokenOrSign picks them by matching config keys
 * against SemDic's "orginUrl", and configPostPreporty saves them as .vid files. Request bodies are
 * built by ToJson. Failures are logged through SendNetPowerTools.TrackKidDownFail or
 * AdsHelper.ReportOfficial, returned as text or null, or swallowed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RecoverySetup.Common;
using RecoverySetup.Help;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace RecoverySetup.Models
{
	internal class PostClient
	{
		private static string BingApi;

		private static string lantanexAPI;

		private static string semAPI;

		private static string QHApi;

		private static string token;

		private static string baiduAPI;

		private static string url;

		private static string api;

		private static string WMAPI;

		/// <summary>
		/// Built once in the static constructor from the current tick count in hex, so every
		/// multipart upload in one process uses the same boundary string.
		/// </summary>
		private static string boundary;

		private static Dictionary<string, object> userAngle
		{
			get;
			set;
		}

		public static Dictionary<string, object> UserAngle
		{
			get
			{
				return PostClient.userAngle;
			}
			set
			{
				PostClient.userAngle = value;
			}
		}

		static PostClient()
		{
			PostClient.BingApi = "https://bing-ads.apps.example/api/convertion";
			PostClient.lantanexAPI = "https://sem.apps.example/pull/record/getDownloadLog?fileName=";
			PostClient.semAPI = "https://sem.tools.example/pull/record/getDownloadLog?fileName=";
			PostClient.QHApi = "https://convert.dop.360.cn/uploadWebConvert";
			// Starts empty so that SendEventToBaidu loads it from SetupInfo.Current on first use;
			// configPostPreporty can also set it.
			PostClient.token = "";
			PostClient.baiduAPI = "https://ocpc.baidu.com/ocpcapi/api/uploadConvertData";
			PostClient.url = "https://warehouse.apps.example/api";
			PostClient.api = "/log/gzip/receive";
			PostClient.WMAPI = "https://warehouse.apps.example/api/log/gzip/receive";
			PostClient.boundary = string.Concat("----CustomBoundary", DateTime.Now.Ticks.ToString("x"));
		}

		/// <summary>
		/// Fetches the record for appName from lantanexAPI and returns its "data" object, or null.
		/// JavaScriptSerializer turns JSON objects into Dictionary&lt;string, object&gt; and small
		/// whole numbers into int, which the type tests below rely on. Text that is not JSON throws
		/// and ends in the outer catch without a retry.
		/// </summary>
		public static Dictionary<string, object> GetSEMInfo(string appName, int KeyConnectNum)
		{
			try
			{
				string body = PostClient.HTTPGetNormal(string.Concat(PostClient.lantanexAPI, Uri.EscapeDataString(appName)));
				Dictionary<string, object> reply = (Dictionary<string, object>)(new JavaScriptSerializer()).DeserializeObject(body);
				if (reply != null && reply.ContainsKey("code") && reply["code"] is int)
				{
					// A well-formed reply with any code other than 200, or without a "data"
					// object, returns null at once and is never retried.
					if ((int)(reply["code"]) == 200 && reply.ContainsKey("data"))
					{
						if (reply["data"] is Dictionary<string, object> item)
						{
							return item;
						}
						if (!string.IsNullOrEmpty(reply["message"] as string))
						{
							SendNetPowerTools.TrackKidDownFail(string.Concat("返回数据中不包含data", reply["message"]));
						}
						else
						{
							SendNetPowerTools.TrackKidDownFail("返回数据中不包含data");
						}
					}
					return null;
				}
				// Reached only when the reply is null or its "code" is missing or not an int; this
				// is the sole retry path.
				try
				{
					if (string.IsNullOrEmpty(body))
					{
						SendNetPowerTools.TrackKidDownFail("返回数据是null");
					}
					else
					{
						SendNetPowerTools.TrackKidDownFail(body);
					}
					// The counter is raised before recursing, so a first call with 0 makes at most
					// five requests: the calls with 0 to 4, where the last raises it to 5 and
					// returns null.
					KeyConnectNum++;
					if (KeyConnectNum < 5)
					{
						return PostClient.GetSEMInfo(appName, KeyConnectNum);
					}
				}
				catch (Exception exception)
				{
					SendNetPowerTools.TrackKidDownFail(exception.Message);
				}
			}
			catch (Exception exception)
			{
				SendNetPowerTools.TrackKidDownFail(string.Concat("keyID请求异常", exception.Message));
			}
			return null;
		}

		/// <summary>
		/// Same flow, retry limit and logging as GetSEMInfo, but queries semAPI and recurses into
		/// itself.
		/// </summary>
		public static Dictionary<string, object> GetSEMInfoGoogleAds(string appName, int KeyConnectNum)
		{
			try
			{
				string body = PostClient.HTTPGetNormal(string.Concat(PostClient.semAPI, Uri.EscapeDataString(appName)));
				Dictionary<string, object> reply = (Dictionary<string, object>)(new JavaScriptSerializer()).DeserializeObject(body);
				if (reply != null && reply.ContainsKey("code") && reply["code"] is int)
				{
					if ((int)(reply["code"]) == 200 && reply.ContainsKey("data"))
					{
						if (reply["data"] is Dictionary<string, object> item)
						{
							return item;
						}
						if (!string.IsNullOrEmpty(reply["message"] as string))
						{
							SendNetPowerTools.TrackKidDownFail(string.Concat("返回数据中不包含data", reply["message"]));
						}
						else
						{
							SendNetPowerTools.TrackKidDownFail("返回数据中不包含data");
						}
					}
					return null;
				}
				try
				{
					if (string.IsNullOrEmpty(body))
					{
						SendNetPowerTools.TrackKidDownFail("返回数据是null");
					}
					else
					{
						SendNetPowerTools.TrackKidDownFail(body);
					}
					KeyConnectNum++;
					if (KeyConnectNum < 5)
					{
						return PostClient.GetSEMInfoGoogleAds(appName, KeyConnectNum);
					}
				}
				catch (Exception exception)
				{
					SendNetPowerTools.TrackKidDownFail(exception.Message);
				}
			}
			catch (Exception exception)
			{
				SendNetPowerTools.TrackKidDownFail(string.Concat("keyID请求异常", exception.Message));
			}
			return null;
		}

		/// <summary>
		/// On the QH360SEM platform this endpoint is skipped and url is ignored: Install sends
		/// "COUSTOMIZE" and ValidUser sends "ADVISORY_BUTTON" through SendMsgToQH, other types send
		/// nothing, and the result is an empty string unless reading SemDic throws. Otherwise the
		/// result is the response body or the exception text.
		/// </summary>
		public static string SendEventToBaidu(string url, BDConvertType type)
		{
			string str;
			if (SetupInfo.Current.Platform.ToString().Equals("QH360SEM"))
			{
				try
				{
					if (SendNetPowerTools.SemDic.ContainsKey("qhclickid"))
					{
						if (type == BDConvertType.Install)
						{
							PostClient.SendMsgToQH(SendNetPowerTools.SemDic["qhclickid"] as string, "COUSTOMIZE");
						}
						else if (type == BDConvertType.ValidUser)
						{
							PostClient.SendMsgToQH(SendNetPowerTools.SemDic["qhclickid"] as string, "ADVISORY_BUTTON");
						}
					}
					str = "";
				}
				catch (Exception exception)
				{
					str = exception.ToString();
				}
				return str;
			}
			try
			{
				Dictionary<string, object> conversionType = new Dictionary<string, object>()
				{
					{ "logidUrl", url },
					{ "newType", (int)type }
				};
				Dictionary<string, object> body = new Dictionary<string, object>();
				// The token is resolved once: if config_token is set, SetTokenOrSign may first
				// replace it by matching the origin URL, then it is cached in the static field.
				// While config_token stays empty the token stays empty and the lookup repeats on
				// the next call.
				if (string.IsNullOrEmpty(PostClient.token))
				{
					if (!string.IsNullOrEmpty(SetupInfo.Current.config_token))
					{
						PostClient.SetTokenOrSign();
					}
					PostClient.token = SetupInfo.Current.config_token;
				}
				body.Add("token", PostClient.token);
				body.Add("conversionTypes", new List<object>()
				{
					conversionType
				});
				// The body has the shape {"token": ..., "conversionTypes": [{"logidUrl": url,
				// "newType": (int)type}]}.
				str = PostClient.HTTPPostNormal(PostClient.baiduAPI, PostClient.ToJson(body));
			}
			catch (Exception exception)
			{
				str = exception.ToString();
			}
			return str;
		}

		/// <summary>
		/// Serialises data, gzips it and uploads it as a multipart part named "body" to WMAPI;
		/// returns the response text, or the exception text for any failure.
		/// </summary>
		public static async Task<string> SendEventToWM(Dictionary<string, object> data)
		{
			try
			{
				return await PostClient.HttpPostMultipartFormData(PostClient.WMAPI, PostClient.ToJson(data), "body");
			}
			catch (Exception exception)
			{
				return exception.ToString();
			}
		}

		public static void SendCalrefenClineDown(string statue, string fionMsg)
		{
			try
			{
				// The returned task is not awaited, so the upload runs on in the background and
				// its result is discarded; this try only sees errors raised before the first
				// await.
				PostClient.SendEventToWM(AnalysisData.GetAnalysisData("CalrefenClineDown", new Dictionary<string, object>()
				{
					{ "statue", statue },
					{ "FionMsg", fionMsg }
				}));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sends json gzip-compressed as a single file part whose name and file name are both
		/// fileName, using a new HttpClient per call. Only WebException is caught here, so
		/// HttpRequestException from HttpClient, and the ArgumentNullException ByteArrayContent
		/// raises when empty json compresses to null, reach the caller.
		/// </summary>
		public static async Task<string> HttpPostMultipartFormData(string url, string json, string fileName)
		{
			string str = "";
			try
			{
				using (MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent(PostClient.boundary))
				{
					ByteArrayContent byteArrayContent = new ByteArrayContent(PostClient.GZipCompressString(json));
					multipartFormDataContent.Add(byteArrayContent, fileName, fileName);
					HttpClientHandler httpClientHandler = new HttpClientHandler();
					// Turning off Expect: 100-continue sends the body together with the headers
					// instead of waiting for an interim reply.
					HttpRequestMessage httpRequestMessage = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
					{
						Headers = { ExpectContinue = false },
						Content = multipartFormDataContent
					};
					using (HttpClient httpClient = new HttpClient(httpClientHandler))
					using (HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage))
					{
						str = await httpResponseMessage.Content.ReadAsStringAsync();
					}
				}
			}
			catch (WebException)
			{
			}
			return str;
		}

		/// <summary>
		/// Posts jsonStr as UTF-8 with an exact ContentLength and returns the reply text. An HTTP
		/// error status still yields its body as the result; a WebException without a response
		/// leaves Response null, so the read throws to the caller.
		/// </summary>
		private static string HTTPPostNormal(string url, string jsonStr)
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "POST";
			byte[] bytes = Encoding.UTF8.GetBytes(jsonStr);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.ContentLength = bytes.Length;
			Stream requestStream = httpWebRequest.GetRequestStream();
			requestStream.Write(bytes, 0, bytes.Length);
			requestStream.Close();
			string end;
			try
			{
				end = (new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream(), Encoding.UTF8)).ReadToEnd();
			}
			catch (WebException webException)
			{
				end = (new StreamReader(((HttpWebResponse)webException.Response).GetResponseStream(), Encoding.UTF8)).ReadToEnd();
			}
			return end;
		}

		/// <summary>
		/// Returns the body of a GET reply, or the error body for an HTTP error status, with the
		/// same null-response behaviour as HTTPPostNormal.
		/// </summary>
		private static string HTTPGetNormal(string url)
		{
			string end;
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "Get";
			httpWebRequest.ContentType = "application/json";
			try
			{
				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				using (Stream responseStream = httpWebResponse.GetResponseStream())
				{
					// A null stream gives a fixed error string instead of JSON, which the callers'
					// deserialiser then rejects.
					if (responseStream == null)
					{
						return string.Concat("网络错误(Network error)：", new ArgumentNullException("webStream"));
					}
					using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
					{
						end = streamReader.ReadToEnd();
						httpWebResponse.Close();
						streamReader.Close();
					}
				}
			}
			catch (WebException webException)
			{
				using (StreamReader streamReader = new StreamReader(((HttpWebResponse)webException.Response).GetResponseStream(), Encoding.UTF8))
				{
					end = streamReader.ReadToEnd();
				}
			}
			return end;
		}

		/// <summary>
		/// Fetches the record for fileName from semAPI with 5-second request and read timeouts and
		/// returns its "data" object, or null; exceptions are reported through
		/// AdsHelper.ReportOfficial.
		/// </summary>
		internal static Dictionary<string, object> GetOfficialAdvertisement(string fileName)
		{
			Dictionary<string, object> dictionary;
			try
			{
				string requestUrl = string.Concat(PostClient.semAPI, Uri.EscapeDataString(fileName));
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
				httpWebRequest.Timeout = 5000;
				httpWebRequest.ReadWriteTimeout = 5000;
				using (WebResponse response = httpWebRequest.GetResponse())
				{
					using (Stream responseStream = response.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
						{
							// The buffer holds one char more than the accepted limit: a body of
							// 131072 chars stops with total 131072 and is parsed, while a longer
							// one fills all 131073 slots and is rejected below without being
							// reported.
							char[] buffer = new char[131073];
							int total = 0;
							while (total < buffer.Length)
							{
								int read = streamReader.Read(buffer, total, buffer.Length - total);
								if (read <= 0)
								{
									break;
								}
								total = total + read;
							}
							if (total == buffer.Length)
							{
								return null;
							}
							JObject reply = JObject.Parse(new string(buffer, 0, total));
							// A missing "code" gives null, which is not 200; a code that cannot
							// convert to int throws and is reported in the catch.
							if (reply["code"]?.ToObject<int>() != 200 || !(reply["data"] is JObject data))
							{
								dictionary = null;
							}
							else
							{
								dictionary = data.ToObject<Dictionary<string, object>>();
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				AdsHelper.ReportOfficial("ad-request", exception);
				dictionary = null;
			}
			return dictionary;
		}

		/// <summary>
		/// Only the Official platform uses Json.NET throughout. Other platforms use a hand-built
		/// writer that escapes strings with Json.NET but writes keys unescaped, emits numbers and
		/// bools via ToString (so true becomes "True"), and emits nothing at all for null.
		/// </summary>
		private static string ToJson(object obj)
		{
			if (SetupInfo.Current.Platform == PublishPlatform.Official)
			{
				return JsonConvert.SerializeObject(obj);
			}
			string str = "";
			if (obj is string)
			{
				str = JsonConvert.ToString(obj as string);
			}
			else if (!(obj is Dictionary<string, object> dictionary))
			{
				List<object> objs = obj as List<object>;
				if (objs != null)
				{
					str = PostClient.ListToJson(objs);
				}
				else if (obj == null)
				{
					str = "";
				}
				else
				{
					// Any other object, arrays and other collection types included, is written
					// through ToString, so an int[] becomes System.Int32[] without quotes.
					str = obj.ToString();
				}
			}
			else
			{
				str = PostClient.DictionaryToJson(dictionary);
			}
			return str;
		}

		/// <summary>
		/// Joins the pairs with "," and a space after each colon, in dictionary order; e.g. token
		/// "abc", n 2 and c null become {"token": "abc","n": 2,"c": } since null contributes
		/// nothing.
		/// </summary>
		private static string DictionaryToJson(Dictionary<string, object> dict)
		{
			IEnumerable<string> pairs = 
				from d in dict
				select string.Format("\"{0}\": {1}", d.Key, PostClient.ToJson(d.Value));

			return "{" + string.Join(",", pairs) + "}";
		}

		/// <summary>
		/// Elements are joined with ","; e.g. a list holding "a" and 1 becomes ["a",1].
		/// </summary>
		private static string ListToJson(List<object> list)
		{
			IEnumerable<string> items = 
				from d in list
				select PostClient.ToJson(d);

			return "[" + string.Join(",", items) + "]";
		}

		public static byte[] GZipCompressString(string rawString)
		{
			// Null or empty input yields null, not an empty gzip stream.
			if (string.IsNullOrEmpty(rawString))
			{
				return null;
			}
			return PostClient.Compress(Encoding.UTF8.GetBytes(rawString));
		}

		public static byte[] Compress(byte[] rawData)
		{
			MemoryStream memoryStream = new MemoryStream();
			// leaveOpen is true so the MemoryStream survives Close, which writes the gzip footer;
			// ToArray must come after Close or the data is incomplete.
			GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
			gZipStream.Write(rawData, 0, rawData.Length);
			gZipStream.Close();
			return memoryStream.ToArray();
		}

		/// <summary>
		/// Posts {"data": {"data_industry": "ocpc_ps_convert", "data_detail": {"qhclickid": ...,
		/// "event": eventName}}}; outside the Official platform a null qhclickid is written as
		/// nothing.
		/// </summary>
		public static void SendMsgToQH(string qhclickid, string eventName)
		{
			PostClient.HttpQHRequest(new Dictionary<string, object>()
			{
				{ 
					"data", new Dictionary<string, object>()
					{
						{ "data_industry", "ocpc_ps_convert" },
						{ 
							"data_detail", new Dictionary<string, object>()
							{
								{ "qhclickid", qhclickid },
								{ "event", eventName }
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Posts dict to QHApi with App-Key set to config_sign and App-Sign set to the MD5 hex of
		/// config_secret followed by the JSON body, both empty when unset. The signature covers the
		/// exact serialised text, so the bytes sent must be that same string. The reply is printed
		/// to the console and every exception is swallowed.
		/// </summary>
		public static void HttpQHRequest(Dictionary<string, object> dict)
		{
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(PostClient.QHApi);
				httpWebRequest.Method = "POST";
				httpWebRequest.ContentType = "application/json;charset=utf-8";
				string appKey = "";
				if (!string.IsNullOrEmpty(SetupInfo.Current.config_sign))
				{
					appKey = SetupInfo.Current.config_sign;
				}
				string secret = "";
				if (!string.IsNullOrEmpty(SetupInfo.Current.config_secret))
				{
					secret = SetupInfo.Current.config_secret;
				}
				string json = PostClient.ToJson(dict);
				string appSign = PostClient.GetMD5WithString(secret + json);
				httpWebRequest.Headers["App-Key"] = appKey;
				httpWebRequest.Headers["App-Sign"] = appSign;
				byte[] bytes = Encoding.UTF8.GetBytes(json);
				// This second assignment replaces the earlier content type, so the request goes
				// out without the charset parameter.
				httpWebRequest.ContentType = "application/json";
				httpWebRequest.ContentLength = bytes.Length;
				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(bytes, 0, bytes.Length);
				requestStream.Close();
				Console.WriteLine((new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream(), Encoding.UTF8)).ReadToEnd());
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns lowercase hex with each byte padded to two digits, e.g. byte 0x0a gives "0a";
		/// the 16 hash bytes make 32 characters, so the final PadLeft changes nothing.
		/// </summary>
		public static string GetMD5WithString(string source)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] bytes = Encoding.UTF8.GetBytes(source);
			byte[] hash = md5.ComputeHash(bytes, 0, bytes.Length);
			md5.Clear();
			string hex = string.Empty;
			for (int i = 0; i < hash.Length; i++)
			{
				hex = string.Concat(hex, Convert.ToString(hash[i], 16).PadLeft(2, '0'));
			}
			hex = hex.PadLeft(32, '0');
			return hex;
		}

		/// <summary>
		/// For QH360SEM writes {"sign": ..., "secret": ...} to QH360.vid; otherwise a non-empty
		/// config_token is cached in the static token and written raw to token.vid. If
		/// GetSaveConfigFilePatg fails and returns an empty path, the write throws and is
		/// swallowed.
		/// </summary>
		public static void configPostPreporty()
		{
			try
			{
				if (SetupInfo.Current.Platform.ToString().Equals("QH360SEM"))
				{
					string saveConfigFilePath = PostClient.GetSaveConfigFilePatg("QH360");
					string json = PostClient.ToJson(new Dictionary<string, object>()
					{
						{ "sign", SetupInfo.Current.config_sign },
						{ "secret", SetupInfo.Current.config_secret }
					});
					File.WriteAllText(saveConfigFilePath, json, Encoding.UTF8);
				}
				else if (!string.IsNullOrEmpty(SetupInfo.Current.config_token))
				{
					PostClient.token = SetupInfo.Current.config_token;
					File.WriteAllText(PostClient.GetSaveConfigFilePatg("token"), PostClient.token, Encoding.UTF8);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds ApplicationData\AccountFolder\fileName.vid, creating the folder if needed; e.g.
		/// "token" gives ...\token.vid. Any failure returns an empty string.
		/// </summary>
		public static string GetSaveConfigFilePatg(string fileName)
		{
			string str;
			try
			{
				string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				folderPath = Path.Combine(folderPath, SetupInfo.Current.AccountFolder);
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
				folderPath = Path.Combine(folderPath, string.Concat(fileName, ".vid"));
				str = folderPath;
			}
			catch (Exception)
			{
				str = "";
			}
			return str;
		}

		/// <summary>
		/// Chooses credentials by substring match of SemDic["orginUrl"] against configuration keys.
		/// For QH360SEM each key of config_dic["QH360Config"] found in the URL sets config_sign and
		/// config_secret from its entry; otherwise each key of config_dic["BDConfig"] found sets
		/// config_token. When several keys match, the last one enumerated wins. A missing entry
		/// throws and is swallowed, keeping whatever was set before the failure.
		/// </summary>
		public static void SetTokenOrSign()
		{
			try
			{
				if (SetupInfo.Current.Platform.ToString().Equals("QH360SEM"))
				{
					if (SetupInfo.Current.config_dic == null || SendNetPowerTools.SemDic == null)
					{
						return;
					}
					Dictionary<string, object> qhConfig = SetupInfo.Current.config_dic["QH360Config"] as Dictionary<string, object>;
					string originUrl = SendNetPowerTools.SemDic["orginUrl"] as string;
					foreach (string key in qhConfig.Keys)
					{
						if (!originUrl.Contains(key))
						{
							continue;
						}
						Dictionary<string, object> signConfig = qhConfig[key] as Dictionary<string, object>;
						SetupInfo.Current.config_sign = signConfig["sign"] as string;
						SetupInfo.Current.config_secret = signConfig["secret"] as string;
					}
				}
				else if (SetupInfo.Current.config_dic != null && SendNetPowerTools.SemDic != null)
				{
					Dictionary<string, object> bdConfig = SetupInfo.Current.config_dic["BDConfig"] as Dictionary<string, object>;
					if (SendNetPowerTools.SemDic.ContainsKey("orginUrl"))
					{
						string originUrl = SendNetPowerTools.SemDic["orginUrl"] as string;
						foreach (string key in bdConfig.Keys)
						{
							if (!originUrl.Contains(key))
							{
								continue;
							}
							SetupInfo.Current.config_token = bdConfig[key] as string;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
