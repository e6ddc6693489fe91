/*
 * Tests language selection. LangRdTrans turns a language code and culture into a dictionary name.
 * SettingService.LanguageList must match SetupInfo's language data. LoadChangeLanguage keeps a
 * listed system language and turns any other into English.
 */
using System.Linq;
using RecoverySetup.Common;
using RecoverySetup.Help;
using Xunit;

namespace RecoverySetup.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void LangRdTrans_MapsCodeAndCultureToADictionaryName()
        {
            // TW, HK and MO map to zh-Hant and CN stays as it is. pt-BR maps to pt-PT and an
            // unknown code gives en-US. An empty code returns the culture unchanged, even fr-CA,
            // which no LanguageType lists.
            Assert.Equal("zh-Hant", LanguageHelper.LangRdTrans("zh", "zh-TW"));
            Assert.Equal("zh-Hant", LanguageHelper.LangRdTrans("zh", "zh-HK"));
            Assert.Equal("zh-Hant", LanguageHelper.LangRdTrans("zh", "zh-MO"));
            Assert.Equal("zh-CN", LanguageHelper.LangRdTrans("zh", "zh-CN"));
            Assert.Equal("pt-PT", LanguageHelper.LangRdTrans("pt", "pt-BR"));
            Assert.Equal("en-US", LanguageHelper.LangRdTrans("xx", "xx-YY"));
            Assert.Equal("fr-CA", LanguageHelper.LangRdTrans("", "fr-CA"));
        }

        [Fact]
        public void LanguageList_ListsEveryLanguageTypeCulture()
        {
            var cultures = SettingService.Instance.LanguageList.Select(l => l.RegionCode).ToArray();

            // The order has to match, not just the set.
            Assert.Equal(SetupInfo.Current.GetLanguageChangeLocationData().Select(l => l.Language).ToArray(), cultures);
            Assert.Equal("日本語", SettingService.Instance.LanguageList.Single(l => l.RegionCode == "ja-JP").DisplayName);
        }

        [Fact]
        public void LoadChangeLanguage_TurnsAnUnlistedSystemLanguageIntoEnglish()
        {
            var setup = SetupInfo.Current;
            // SetupInfo.Current is shared, so the language is saved here and put back in finally.
            var (code, name) = (setup.LangCode, setup.UICulture_Name);
            try
            {
                setup.Init(s => { s.LangCode = "ja"; s.UICulture_Name = "ja-JP"; });
                setup.LoadChangeLanguage();
                Assert.Equal(("ja", "ja-JP"), (setup.LangCode, setup.UICulture_Name));

                // sw is not listed, so both the code and the culture become English.
                setup.Init(s => { s.LangCode = "sw"; s.UICulture_Name = "sw-KE"; });
                setup.LoadChangeLanguage();
                Assert.Equal(("en", "en-US"), (setup.LangCode, setup.UICulture_Name));
            }
            finally
            {
                setup.Init(s => { s.LangCode = code; s.UICulture_Name = name; });
            }
        }
    }
}
