/*
 * Maps a binding value to Visibility: null collapses the element and removes it from layout, and
 * any non-null value makes it Visible. It is the reverse of InverseNullToVisibilityConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JS_SCiO_Troubleshooter.Converters
{
    internal class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            if (value == null)
                return System.Windows.Visibility.Collapsed;
            else
                return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // Conversion back is unsupported, so use it only in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
