/*
 * View model for the setup window's title, icon text, progress text and language choice. The
 * constructor calls AccountConfig.DownLoadAppConfig, then ChangeUI builds the localised title and
 * CreatUI fills the language list and copies the culture name and language code from
 * SetupInfo.Current. ChangeLangu later writes the selected culture and its matching two-letter
 * code back into SetupInfo.Current. Each property set through SetProperty raises PropertyChanged
 * from ViewModelBase, so bound controls refresh.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using RecoverySetup.Common;
using RecoverySetup.Help;
using RecoverySetup.Accounts;
using RecoverySetup.Until;

namespace RecoverySetup.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
       
        /// <summary>
        /// Starts as the OS UI culture name, but CreatUI replaces it with the value held in
        /// SetupInfo.Current during construction.
        /// </summary>
        private string culture_Name = System.Globalization.CultureInfo.CurrentUICulture.Name;
        public string UICulture_Name { 
            get => culture_Name; 
            set => SetProperty(ref culture_Name, value); 
        }


        /// <summary>
        /// 拿到当前系统支持的语言
        /// zh-cn
        /// </summary>
        private string langCode = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        /// <summary>
        /// Two-letter language code, e.g. "zh" for both zh-CN and zh-Hant. Like UICulture_Name, it
        /// is overwritten from SetupInfo.Current in CreatUI.
        /// </summary>
        public string LangCode { 
            get => langCode; 
            set => SetProperty(ref langCode, value); 
        }


        /// <summary>
        /// 指保存 DataGrid 控件中选中的项目的属性。
        /// </summary>
        private string selectLanguageCode;
        /// <summary>
        /// Holds a culture name from the Language values of ArchiveLanguages, such as "ja-JP", or
        /// the cancel entry's text. ChangeLangu uses it to look up the matching code.
        /// </summary>
        public string SelectLanguageCode { 
            get => selectLanguageCode; 
            set => SetProperty(ref selectLanguageCode, value); 
        }
        #region
        /// <summary>
        /// 这个属性用来判断是否点了下载按钮
        /// </summary>
        public bool IsStartDown { get; set; }
        #endregion



        #region
        private ObservableCollection<ArchiveLanguage> archiveLanguages;
        public ObservableCollection<ArchiveLanguage> ArchiveLanguages { 
            get => archiveLanguages; 
            set => SetProperty(ref archiveLanguages, value); 
        }
        #endregion



        #region
        public MainViewModel()
        {
            // This call runs before ChangeUI, which then reads the app name and version from
            // SetupInfo.Current.
            AccountConfig.DownLoadAppConfig(false);

            ChangeUI();
        }
        #endregion


        #region UI
        #region 静态属性
        private string titleName;
        public string TitleName { 
            get => titleName; 
            set => SetProperty(ref titleName, value); 
        }
        #endregion
        #region & 方法
        /// <summary>
        /// 修改界面
        /// </summary>
        public void ChangeUI()
        {
            #region
            string titleValue = LanguageHelper.GetValue("Title_Instal").ToString();
            // Produces the localised Title_Instal text, a space, the app name, then "V" followed
            // by the configured current version.
            TitleName = titleValue + " " + SetupInfo.Current.AppName + " V" + SetupInfo.Current.ConfigCurrentVersion;
            #endregion
            CreatUI();
        }
        #endregion
        #endregion

        #region
        /// <summary>
        /// 创建语言列表
        /// </summary>
        public void CreatUI()
        {
            #region 
            // Each entry pairs a two-letter code with the culture name that is selected. "zh"
            // appears twice, for zh-CN and zh-Hant, so lookups must go by Language, not Code. The
            // last entry, with code "0", serves as the cancel choice.
            ArchiveLanguages = new ObservableCollection<ArchiveLanguage>
                  {
                   new ArchiveLanguage() { Code = "ar", Language = "ar-SA" },
                   new ArchiveLanguage() { Code = "bn", Language = "bn-BD" },
                   new ArchiveLanguage() { Code = "de", Language = "de-DE" },
                   new ArchiveLanguage() { Code = "en", Language = "en-US" },
                   new ArchiveLanguage() { Code = "es", Language = "es-ES" },
                   new ArchiveLanguage() { Code = "fr", Language = "fr-FR" },
                   new ArchiveLanguage() { Code = "hi", Language = "hi-IN" },
                   new ArchiveLanguage() { Code = "id", Language = "id-ID" },
                   new ArchiveLanguage() { Code = "it", Language = "it-IT" },
                   new ArchiveLanguage() { Code = "ja", Language = "ja-JP" },
                   new ArchiveLanguage() { Code = "ko", Language = "ko-KR" },
                   new ArchiveLanguage() { Code = "pt", Language = "pt-PT" },
                   new ArchiveLanguage() { Code = "ru", Language = "ru-RU" },
                   new ArchiveLanguage() { Code = "th", Language = "th-TH" },
                   new ArchiveLanguage() { Code = "tr", Language = "tr-TR" },
                   new ArchiveLanguage() { Code = "vi", Language = "vi-VN" },
                   new ArchiveLanguage() { Code = "zh", Language = "zh-CN" },
                   new ArchiveLanguage() { Code = "zh", Language = "zh-Hant" },
                   new ArchiveLanguage() { Code = "0", Language = "取消" }
                  };
            #endregion


            // Copying from SetupInfo.Current after the list is built makes the view show the
            // language loaded at startup instead of the OS defaults set by the field initialisers.
            UICulture_Name = SetupInfo.Current.UICulture_Name;
            LangCode = SetupInfo.Current.LangCode;

        }
        #endregion


        #region 切换语言
        public void ChangeLangu()
        {
            try
            {
                // Choosing the cancel entry leaves both the view model and SetupInfo.Current
                // unchanged.
                if (SelectLanguageCode != "取消")
                {
                    // 语言  zh-CN
                    UICulture_Name = SelectLanguageCode;
                    SetupInfo.Current.UICulture_Name = SelectLanguageCode;
                    // The code is found by matching the culture name, e.g. "zh-Hant" gives "zh". A
                    // name absent from the list yields null, and that null is stored as the code.
                    string code = ArchiveLanguages.Where(lang => lang.Language == SelectLanguageCode).Select(lang => lang.Code).FirstOrDefault();
                    SetupInfo.Current.LangCode = code;
                }

            }
            catch (Exception)
            {
                
            }
        }

        #endregion

        /// <summary>
        /// Read from SetupInfo.Current.AppName once, when the view model is created. It only
        /// changes afterwards if the property itself is set.
        /// </summary>
        private string iconTitle = SetupInfo.Current.AppName;
        public string IconTitle { 
            get => iconTitle; 
            set => SetProperty(ref iconTitle, value); 
        }

        private string progressValue = "0";
        public string ProgressValue { 
            get => progressValue; 
            set => SetProperty(ref progressValue, value); 
        }
    }

    /// <summary>
    /// 能存放语言类型
    /// </summary>
    public class ArchiveLanguage
    {
        /// <summary>
        /// Two-letter language code. It is not unique within ArchiveLanguages.
        /// </summary>
        public string Code { get; set; }

        public string Language { get; set; }
    }
}
