using RecoverySetup.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RecoverySetup.Help
{
    public class LanguageHelper
    {
        /// <summary>
        /// Region names of bundled dictionaries, Chinese excluded; LangRdTrans picks the first
        /// whose part before '-' equals the language code.
        /// </summary>
        public static List<string> InnerLanguagesList = new List<string>()
        {
            "vi-VN",
            "tr-TR",
            "th-TH",
            "ru-RU",
            "pt-PT",
            "ko-KR",
            "ja-JP",
            "it-IT",
            "id-ID",
            "hi-IN",
            "fr-FR",
            "es-ES",
            "en-US",
            "de-DE",
            "bn-BD",
            "ar-SA",
        };
        /// <summary>
        /// Creates and loads a fresh ResourceDictionary on every call; if setting Source throws,
        /// the English dictionary is loaded instead. A missing key returns an empty string rather
        /// than null.
        /// </summary>
        public static string GetValue(string key)
        {
            ResourceDictionary resource = new ResourceDictionary();
            try
            {
                string langCode = SetupInfo.Current.LangCode;
                string name = SetupInfo.Current.UICulture_Name;
                string lang = LangRdTrans(langCode, name);
                resource.Source = new Uri(string.Concat("pack://application:,,,/RecoverySetup;component/Lang/", lang, ".xaml"), UriKind.RelativeOrAbsolute);
            }
            catch
            {
                resource.Source = new Uri("pack://application:,,,/RecoverySetup;component/Lang/en-US.xaml", UriKind.RelativeOrAbsolute);
            }
            // Linear scan matching keys by their string form.
            foreach (var itemKey in resource.Keys)
            {
                if (itemKey.ToString() == key)
                {
                    return resource[key].ToString();
                }
            }

            return "";
        }
        /// <summary>
        /// Traced: ("zh","zh-TW") gives "zh-Hant"; ("zh","zh-CN") gives "zh-CN"; ("fr","fr-CA")
        /// gives "fr-FR"; ("pl","pl-PL") gives "en-US"; a null or empty code returns langName
        /// unchanged.
        /// </summary>
        public static string LangRdTrans(string langCode, string langName)
        {
            try
            {
                if (!string.IsNullOrEmpty(langCode))
                {
                    if (langCode == "zh")
                    {
                        return (langName != "zh-HK" && langName != "zh-MO" && langName != "zh-TW")
                            ? langName
                            : "zh-Hant";
                    }
                    return InnerLanguagesList.FirstOrDefault(code => code.Split('-')[0] == langCode) ?? "en-US";
                }
                return langName;
            }
            catch (Exception e)
            {
                return "en-US";
            }
        }
    }
}
