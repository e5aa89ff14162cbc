/*
 * Lets XAML bindings show localized text. The converter ignores the bound value and looks up its
 * ConverterParameter as a string ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TTDbConfiger
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LangStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or non-string parameter gives empty text instead of the exception UIStr
            // would throw. ConvertBack throws, so bindings must be one-way.
            if (string.IsNullOrEmpty(parameter as string))
            {
                return string.Empty;
            }
            else
            {
                return AppUtils.UIStr(parameter as string);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
