/*
 * Singleton service behind the language picker. LanguageList builds once, by reflection, a sorted
 * list of LanguageModel entries from the LanguageType fields that carry a LanguageAttribute.
 * Setting Language maps the value to a bundled region name, moves the matching already-merged
 * resource dictionary to the end of Application.Current.Resources.MergedDictionaries, then raises
 * LanguageChangedHandler and PropertyChanged. CurrentItem links the selected LanguageModel to the
 * Language string, and LangCode must be set before Language for the mapping to use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RecoverySetup.Help;

namespace RecoverySetup.Help
{
    public class SettingService : BaseService
    {
        private static SettingService _instance;
        private List<LanguageModel> _languageList;
        public delegate void LanguageChangedEvent(string region);

        public event LanguageChangedEvent LanguageChangedHandler;
        /// <summary>
        /// Created on first access; the public constructor still allows other instances, each with
        /// its own list and events.
        /// </summary>
        public static SettingService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SettingService();
                }
                return _instance;
            }
        }

        public SettingService()
        {
        }

        public IEnumerable<LanguageModel> LanguageList
        {
            get
            {
                // Built on the first read and cached afterwards; enum fields without the attribute
                // are skipped.
                if (_languageList == null)
                {
                    _languageList = new List<LanguageModel>();
                    Type enumType = typeof(LanguageType);
                    foreach (object item in Enum.GetValues(enumType))
                    {
                        object[] attributes = enumType.GetField(item.ToString()).GetCustomAttributes(typeof(LanguageAttribute), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            var attr = (LanguageAttribute)attributes[0];
                            _languageList.Add(new LanguageModel
                            {
                                Val = (int)item,
                                FieldName = item.ToString(),
                                DisplayName = attr.DisplayName,
                                RegionCode = attr.RegionCode
                            });
                        }
                    }
                    // Sort uses LanguageModel.CompareTo, so entries are ordered by field name, not
                    // by Val.
                    _languageList.Sort();
                }
                return _languageList;
            }
        }

        public string LangCode { get; set; }

        private string _language;
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                var lang = value.Split('-')[0];
                // The mapping uses LangCode, not the value's own prefix: with LangCode "fr" and
                // value "fr-CA" the result is "fr-FR"; with LangCode empty the value itself is
                // kept.
                var langRegion = LanguageHelper.LangRdTrans(LangCode, value);
                // LangRdTrans never returns null, so this branch does not run.
                if (langRegion == null)
                {
                    _language = "en-US";
                    CurrentItem = _language;
                }
                else
                {
                    if (langRegion != CurrentItem)
                    {
                        _language = langRegion;
                    }
                }
                var _langDictionaryList = new List<ResourceDictionary>();
                // Copies the merged dictionaries so the search below does not depend on the Remove
                // and Add that follow.
                foreach (var dictionary in Application.Current.Resources.MergedDictionaries)
                {
                    _langDictionaryList.Add(dictionary);
                }
                var requestedCulture = $"pack://application:,,,/RecoverySetup;component/Lang/{_language}.xaml";
                // Only dictionaries already merged into the application are searched, matched on
                // the exact pack URI string; nothing is loaded from disk here.
                var resourceDictionary = _langDictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                if (resourceDictionary == null)
                {
                    requestedCulture = "pack://application:,,,/RecoverySetup;component/Lang/en-US.xaml";
                    resourceDictionary = _langDictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                }
                // Remove then Add moves the dictionary to the end of the merged list, and in WPF
                // the later dictionary wins when keys collide, so its strings replace those of the
                // previous language.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                // Handlers receive the value as passed in, not the mapped region name.
                LanguageChangedHandler?.Invoke(value);
                OnPropertyChanged("Language");
            }
        }

        private LanguageModel _currentItem;
        /// <summary>
        /// Typed as object so a binding can set either a region string or a LanguageModel.
        /// </summary>
        public object CurrentItem
        {
            get
            {
                if (_currentItem == null)
                {
                    // Picks the entry whose RegionCode equals Language; if none matches it stays
                    // null and the lookup repeats on the next read.
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(this.Language));
                }
                return _currentItem;
            }
            set
            {
                if (value is string)
                {
                    // A string only selects the matching item without changing Language; a
                    // LanguageModel also sets Language, which swaps the dictionaries.
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(value as string));
                }
                else if (value is LanguageModel)
                {
                    Language = (value as LanguageModel).RegionCode;
                    _currentItem = value as LanguageModel;
                }
                OnPropertyChanged("CurrentItem");
            }
        }
    }
}
