/*
 * Fixes which languages the setup offers and in what order. Each member carries its native display
 * name and a culture tag through the Language attribute. LanguageTests expects
 * SettingService.LanguageList to give these cultures in the same order as SetupInfo's language
 * data.
 */
namespace RecoverySetup.Help
{
    /// <summary>
    /// Languages offered by SettingService.LanguageList, each tagged with its own name and culture.
    /// </summary>
    public enum LanguageType
    {
        [Language("العربية", "ar-SA")]
        ar_SA,
        [Language("বাংলা", "bn-BD")]
        bn_BD,
        [Language("Deutsch", "de-DE")]
        de_DE,
        [Language("English", "en-US")]
        en_US,
        [Language("Español", "es-ES")]
        es_ES,
        [Language("Français", "fr-FR")]
        fr_FR,
        [Language("हिन्दी", "hi-IN")]
        hi_IN,
        [Language("Bahasa Indonesia", "id-ID")]
        id_ID,
        [Language("Italiano", "it-IT")]
        it_IT,
        [Language("日本語", "ja-JP")]
        ja_JP,
        [Language("한국어", "ko-KR")]
        ko_KR,
        /// <summary>
        /// LangRdTrans maps pt-BR to this pt-PT entry.
        /// </summary>
        [Language("Português", "pt-PT")]
        pt_PT,
        [Language("Русский", "ru-RU")]
        ru_RU,
        [Language("ไทย", "th-TH")]
        th_TH,
        [Language("Türkçe", "tr-TR")]
        tr_TR,
        [Language("Tiếng Việt", "vi-VN")]
        vi_VN,
        [Language("简体中文", "zh-CN")]
        zh_CN,
        /// <summary>
        /// This culture is a script tag rather than a region; LangRdTrans folds zh-TW, zh-HK and
        /// zh-MO into it.
        /// </summary>
        [Language("繁體中文", "zh-Hant")]
        zh_Hant
    }
}
