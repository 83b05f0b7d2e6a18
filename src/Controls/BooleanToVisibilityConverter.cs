/*
 * Maps a binding value to Visibility: true, null or any non-bool gives Visible, and false gives
 * Hidden rather than Collapsed, so the element keeps its layout space; ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace quant.Controls
{
    internal class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is Boolean))
            {
                return Visibility.Visible;
            }

            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
