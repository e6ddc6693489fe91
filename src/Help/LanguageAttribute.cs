/*
 * Attribute placed on enum fields to give each a display name and region code, read by reflection
 * in SettingService.LanguageList; with no arguments both default to Simplified Chinese values.
 */
using System.Runtime.CompilerServices;

namespace RecoverySetup.Help
{
    /// <summary>
    /// AllowMultiple false matches the reader, which takes only the first attribute found on a
    /// field.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
    class LanguageAttribute : System.Attribute
    {
        public string DisplayName { get; private set; }

        public string RegionCode { get; private set; }

        public LanguageAttribute(string displayName = "简体中文", 
                                 string regionCode = "zh-CN",
                                 [CallerMemberName]string fieldName = null
                                 )
        {
            this.DisplayName = displayName;
            this.RegionCode = regionCode;
        }
    }
}
