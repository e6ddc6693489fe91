/*
 * Holds the installer's process-wide settings in one lazily created instance reached through
 * Current: product names, install and config folders, remote config and download URLs, CDN choice
 * flags, UI language and assorted download and report state. The private constructor fills the
 * defaults and then calls SetData, which derives the role file name and path from
 * Role_InnerFileName and Role_OutermostFolder. Only AppName, AppIconPath, InstallerDir and
 * ConfigCurrentVersion raise PropertyChanged for binding; the rest are plain fields or
 * auto-properties that other code writes during setup. LoadChangeLanguage narrows the system UI
 * language to the offered list.
 */
using RecoverySetup.Models;
using RecoverySetup.Until;
using RecoverySetup.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Globalization;
using System.IO;

namespace RecoverySetup.Common
{
    public class SetupInfo : INotifyPropertyChanged
    {
        #region BD_
        public string BD_Url = "";
        #endregion
        #region 下载
        /// <summary>
        /// Lazy with isThreadSafe true builds the single instance once even if several threads read
        /// Current at the same moment; the constructor runs on that first read, not when the type
        /// loads.
        /// </summary>
        private static readonly Lazy<SetupInfo> _instance = new Lazy<SetupInfo>(() => new SetupInfo(), true);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName would fill in the caller's name, but the setters below pass the name
        /// explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static SetupInfo Current { get { return _instance.Value; } }

        /// <summary>
        /// Runs caller-supplied setup against this instance; any exception from the action is
        /// swallowed and reported only as false, and a null action counts as success.
        /// </summary>
        public bool Init(Action<SetupInfo> initAction)
        {
            try
            {
                initAction?.Invoke(this);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Not initialised here, so it stays null until some other code assigns it.
        /// </summary>
        public Dictionary<string, object> config_dic; 
        public string PackageName { get; set; } = "win.wonderful.datarecovery";

        public string SetupIndetifity { get; set; } = "Hai";

        public string MainProhectName { get; set; } = "Data Recovery Launcher.exe";


        public string AppRegPath { get; set; } = @"HKEY_CURRENT_USER\Software\Wonderful\WonderfulFileRecovery";

        /// <summary>
        /// Captured when the instance is created, e.g. "pt-BR" for a Brazilian Portuguese UI;
        /// LoadChangeLanguage may later overwrite it with "en-US".
        /// </summary>
        private string culture_Name = CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// Two-letter code of the same culture, e.g. "pt"; this is the value compared against the
        /// Code entries of GetLanguageChangeLocationData.
        /// </summary>
        private string langCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// Order matters: AppName, Role_InnerFileName and Role_OutermostFolder must be assigned
        /// before SetData, which reads all three.
        /// </summary>
        private SetupInfo()
        {
            Platform = PublishPlatform.Official;
            InstallerDir = "WonderfulFileRecovery";
            AppName = "Calrefen Data Recovery";
            PackageName = "win.wonderful.datarecovery";
            AppIconPath = "/RecoverySetup;component/Images/logo.ico";
            GrayUrl = "https://wallpaper.jalbera.example/web/SemConfig/FileRecovery/FileRecovery-Official.json";
            Role_OutermostFolder = "WonderfulFileRecoveryConfig";
            Role_InnerFileName = "FileRecovery-Official";
            MainProhectName = "Data Recovery Launcher.exe";
            AccountFolder = "WonderfulFileRecoveryInstaller";
            SetData();
        }

        /// <summary>
        /// Derived values are computed once; changing AppName or the role fields later does not
        /// update StaticAppName, GrayRoleFileName or GrayRoleLocationPath unless SetData runs
        /// again. With Role_InnerFileName "X" the file name is "X.txt" while the location path is
        /// built from "X.json".
        /// </summary>
        private void SetData()
        {
            StaticAppName = AppName;
            GrayRoleFileName = Role_InnerFileName + ".txt";
            GrayRoleLocationPath = Utils.CreatUserRoleFilePath(Role_InnerFileName + ".json", Role_OutermostFolder);
        }

        public string ConfigRole = "a";
        
        private string _appName;
        public string AppName
        {
            get => _appName;
            set
            {
                _appName = value;
                OnPropertyChanged("AppName");
            }
        }
        public PublishPlatform Platform { get; set; }
        private string appIconPath;
        public string AppIconPath
        {
            get => appIconPath;
            set
            {
                appIconPath = value;
                OnPropertyChanged("AppIconPath");
            }
        }

        /// <summary>
        /// Static copy of AppName for code that has no instance at hand; set by SetData.
        /// </summary>
        public static string StaticAppName { get; set; }
        private string accountFileName;
        public string AccountFileName
        {
            get => accountFileName;
            set
            {
                accountFileName = value;
            }
        }

        private string accountFolder;
        public string AccountFolder
        {
            get => accountFolder;
            set
            {
                accountFolder = value;
            }
        }

        public string AccountLocationPath { get; set; }

        public const string AliyunPackageHost = "https://wallpaper.jalbera.example";

        public string Package_Start_Link = "https://wallpaper.jalbera.example/web/package/";

        private string installerDir;
        public string InstallerDir
        {
            get => installerDir;
            set
            {
                installerDir = value;
                OnPropertyChanged("InstallerDir");
            }
        }

        private string grayUrl;
        public string GrayUrl
        {
            get => grayUrl;
            set
            {
                grayUrl = value;
            }
        }

        public string Role_OutermostFolder { get; set; }

        public string Role_InnerFileName { get; set; }

        public string GrayRoleFileName { get; set; }

        public string GrayRoleLocationPath { get; set; }

        /// <summary>
        /// Wraps culture_Name without change notification, so bound UI does not refresh when it
        /// changes.
        /// </summary>
        public string UICulture_Name
        {
            get => culture_Name;
            set
            {
                culture_Name = value;
            }
        }

        public string LangCode
        {
            get => langCode;
            set
            {
                langCode = value;
            }
        }
        private string configCurrentVersion;
        public string ConfigCurrentVersion
        {
            get => configCurrentVersion;
            set
            {
                configCurrentVersion = value;
                OnPropertyChanged("ConfigCurrentVersion");
            }
        }
        public string DownLoadURL { get; set; }

        public string DownLoadFallbackURL { get; set; } = "";

        public string config_sign = "";
        public string config_secret = "";
        public string config_token = "";
        public string config_domain = "";
        public string BunnyHostResult { get; set; } = "";

        public string DownloadCdnRole { get; set; } = "";

        public string DownloadCdnHost { get; set; } = "";

        public bool IsBunnyDownloadRole { get; set; }

        public bool HasFallbackToAliyun { get; set; }

        public bool BunnyFirstDownloadReported { get; set; }
        private string osVersion="";
        public string url { get; set; }

        public bool IsSend = false;
        #endregion

        /// <summary>
        /// A system language whose two-letter code is not offered falls back to English; an
        /// offered one stays, and LanguageHelper.LangRdTrans maps its region.
        /// </summary>
        public void LoadChangeLanguage()
        {
            // With a system UI of "pt-BR", LangCode "pt" is in the list so both values stay; with
            // "pl-PL" nothing matches, so both become English. Codes are compared
            // case-sensitively.
            if (!GetLanguageChangeLocationData().Exists(lang => lang.Code == LangCode))
            {
                LangCode = "en";
                UICulture_Name = "en-US";
            }
        }

        /// <summary>
        /// Instance fields with the same names as the static fields of SendNetPowerTools; the two
        /// sets are separate storage and do not share values.
        /// </summary>
        public Dictionary<string, object> SemDic = new Dictionary<string, object>();

        public string DownExeName = "";

        public string AssociRule = "";

        public string IsDistributeSuc = "";
        /// <summary>
        /// Follows Path.Combine, so a rooted childName replaces parentPath entirely.
        /// </summary>
        public string GetChildPath(string parentPath, string childName)
        {
            return Path.Combine(parentPath, childName);
        }

        /// <summary>
        /// Builds a new 18-entry list on every call; "zh" appears twice, so a lookup by Code finds
        /// the zh-CN entry first. LoadChangeLanguage reads only the Code field.
        /// </summary>
        public List<ArchiveLanguage> GetLanguageChangeLocationData()
        {
            return new List<ArchiveLanguage>()
            {
                new ArchiveLanguage() {Code = "ar", Language = "ar-SA"},
                new ArchiveLanguage() {Code = "bn", Language = "bn-BD"},
                new ArchiveLanguage() {Code = "de", Language = "de-DE"},
                new ArchiveLanguage() {Code = "en", Language = "en-US"},
                new ArchiveLanguage() {Code = "es", Language = "es-ES"},
                new ArchiveLanguage() {Code = "fr", Language = "fr-FR"},
                new ArchiveLanguage() {Code = "hi", Language = "hi-IN"},
                new ArchiveLanguage() {Code = "id", Language = "id-ID"},
                new ArchiveLanguage() {Code = "it", Language = "it-IT"},
                new ArchiveLanguage() {Code = "ja", Language = "ja-JP"},
                new ArchiveLanguage() {Code = "ko", Language = "ko-KR"},
                new ArchiveLanguage() {Code = "pt", Language = "pt-PT"},
                new ArchiveLanguage() {Code = "ru", Language = "ru-RU"},
                new ArchiveLanguage() {Code = "th", Language = "th-TH"},
                new ArchiveLanguage() {Code = "tr", Language = "tr-TR"},
                new ArchiveLanguage() {Code = "vi", Language = "vi-VN"},
                new ArchiveLanguage() {Code = "zh", Language = "zh-CN"},
                new ArchiveLanguage() {Code = "zh", Language = "zh-Hant"}
            };
        }
        
    }
}
