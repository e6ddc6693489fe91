/*
 * Static helpers that report installer progress: each Track method picks a state label and an
 * optional reason and hands them to RecordInstallerStep, which puts them in a dictionary, shortens
 * the reason with AnalysisData.ClipStringToShort, wraps it with AnalysisData.GetAnalysisData under
 * the event name install_progress and posts it through PostClient.SendEventToWM. Every event shown
 * uses that same event name. Send failures are caught and dropped; RecordInstallOverData has no
 * catch of its own and relies on its caller.
 */
using System;
using System.Collections.Generic;
using RecoverySetup.Models;

namespace RecoverySetup.Help
{
    public class SendNetPowerTools
    {
        public static Dictionary<string, object> SemDic = new Dictionary<string, object>();
        public static string DownExeName="";
        public static string AssociRule = "";
        public static string IsDistributeSuc = "";
        public static bool IsSend = false;

        /// <summary>
        /// runPath is not used. If the first send throws, a second crash event is tried; failReason
        /// is added only when the exception message is non-empty.
        /// </summary>
        public static void TrackApplicationStartFaileLocation(string savePath,string runPath)
        {
            try
            {
                var data = new Dictionary<string, object>();
                data.Add("state", "运行主项目失败");
                if (!string.IsNullOrEmpty(savePath))
                {
                    data.Add("exeSavePath", AnalysisData.ClipStringToShort(savePath));
                }
                PostClient.SendEventToWM(AnalysisData.GetAnalysisData("install_progress", data));
            }
            catch (Exception e1)
            {
                try
                {
                    var data = new Dictionary<string, object>();
                    data.Add("state", "运行主项目崩溃");
                    if (!string.IsNullOrEmpty(e1.Message))
                    {
                        data.Add("failReason", AnalysisData.ClipStringToShort(e1.Message));
                    }
                    PostClient.SendEventToWM(AnalysisData.GetAnalysisData("install_progress", data));
                }
                catch (Exception ignored)
                {
                }

            }
        }

        public static void TrackInstallerBegin()
        {
            RecordInstallerStep("安装器启动");
        }

        public static void TrackInstallerInstallClick()
        {
            RecordInstallerStep("点击安装按钮");
        }

        public static void TrackClearFailed(string reason)
        {
            RecordInstallerStep("清除文件失败", reason);
        }

        public static void TrackInstallerDownloadSuccess()
        {
            RecordInstallerStep("下载成功");
        }

        public static void TrackDownloadDebug(string state, string message = "")
        {
            RecordInstallerStep(state, message);
        }

        /// <summary>
        /// Sends the duration under a separate "times" key with state "downTimes" instead of
        /// failReason; e.g. 42 is sent as the string "42".
        /// </summary>
        public static void TrackDownTimes(int seconds)
        {
            try
            {
                var data = new Dictionary<string, object>();
                data.Add("state", "downTimes");
                data.Add("times", seconds.ToString());
                PostClient.SendEventToWM(AnalysisData.GetAnalysisData("install_progress", data));
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// The size is appended to the label text itself, e.g. 1048576 ends the text with "
        /// 1048576", and the text goes under the "custom" key rather than "state".
        /// </summary>
        public static void TrackDownOverDataNum(long fileSize)
        {
            try
            {
                RecordInstallOverData("下载完成，文件大小 "+fileSize);
            }
            catch (Exception)
            {
                return;
            }
        }

        public static void TrackInstallerCheck(string eventName, string msg)
        {
            RecordInstallerStep(eventName, msg);
        }

        public static void TrackInstallerDownloadFailed(string reason)
        {
            RecordInstallerStep("下载失败",reason);
        }
        
        public static void TrackInstallerInstalledFailed(string reason)
        {
            RecordInstallerStep("安装失败",reason);
        }
        
        public static void TrackInstallerInstalledSuccess()
        {
            RecordInstallerStep("install_succ");
        }
        public static void TrackWin10LowReport()
        {
            RecordInstallerStep("安装win10一下");
        }
        public static void TrackInstallerStartClick()
        {
            RecordInstallerStep("点击启动按钮");
        }
        
        /// <summary>
        /// The reason is the enum name of the given state, so a value named X is sent as "X".
        /// </summary>
        public static void TrackInstallerCancelClick(StateEnum state)
        {
            RecordInstallerStep("点击取消按钮", state.ToString());
        }
        
        public static void TrackInstallerStartSuccess()
        {
            RecordInstallerStep("成功启动软件");
        }
        
        public static void TrackInstallerStartFailed(string reason)
        {
            RecordInstallerStep("启动软件失败", reason);
        }
        
        public static void TrackInstallerAbnormal(string exp)
        {
            RecordInstallerStep("安装器全局异常", exp);
        }
        
        public void RecordException(string message, Exception exception)
        {
           
        }

        /// <summary>
        /// When isKid is false a fixed text is sent, whatever kids holds.
        /// </summary>
        public static void TrackKidDownComplet(bool isKid,string kids="")
        {
            RecordInstallerStep("kid获取",isKid?kids:"未获取到kid");
        }

        public static void TrackKidDownFail(string reasons)
        {
            RecordInstallerStep("kid获取失败", reasons);
        }

        /// <summary>
        /// A null or empty failReason is left out of the payload entirely rather than sent empty.
        /// </summary>
        private static void RecordInstallerStep(string state, string failReason = "")
        {
            try
            {
                var data = new Dictionary<string, object>();
                data.Add("state", state);
                if (!string.IsNullOrEmpty(failReason))
                {
                    data.Add("failReason",AnalysisData.ClipStringToShort(failReason));
                }
                PostClient.SendEventToWM(AnalysisData.GetAnalysisData("install_progress", data));
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Has no try/catch of its own; TrackDownOverDataNum catches its exceptions.
        /// </summary>
        private static void RecordInstallOverData(string state)
        {
            var data = new Dictionary<string, object>();
            data.Add("custom", state);
            PostClient.SendEventToWM(AnalysisData.GetAnalysisData("install_progress", data));
        }
    }




   
}
