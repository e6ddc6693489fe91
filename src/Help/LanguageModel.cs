/*
 * One selectable language built from a LanguageType field and its LanguageAttribute; CompareTo
 * orders by FieldName with culture-sensitive string comparison, which is how SettingService sorts
 * its list.
 */
using System;

namespace RecoverySetup.Help
{
    public class LanguageModel : IComparable<LanguageModel>
    {
        public int Val { get; set; } = -1;

        public string FieldName { get; set; } = String.Empty;

        public string DisplayName { get; set; } = String.Empty;

        public string RegionCode { get; set; } = String.Empty;

        public int CompareTo(LanguageModel compareModel)
        {
            // A null compareModel throws NullReferenceException.
            return FieldName.CompareTo(compareModel.FieldName);
        }
    }
}
