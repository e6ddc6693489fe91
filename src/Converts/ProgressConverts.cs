/*
 * WPF converter that turns a double progress value into the localized Title_trip10 text followed
 * by the percentage, for one-way binding only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RecoverySetup.Help;

namespace RecoverySetup.Converts
{
    public class ProgressConverts : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var val = (double)value;
                // Format 00.0 pads to two integer digits, e.g. 7.5 gives "(07.5%)" and 100 gives
                // "(100.0%)"; the value is taken as already being a percentage.
                return String.Format("{0}({1:00.0}%)", LanguageHelper.GetValue("Title_trip10"), val);
            }
            // Any non-double input, including null, yields an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
