/*
 * Multi-binding converter that turns a bool into a Visibility. By default true hides and false
 * shows, and a second bound value whose text is "true" flips that mapping.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace quant.ViewModels
{
    class BoolToVisibilityConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one or three bound values are accepted; any other count leaves the target
            // untouched.
            if (values.Length != 1 && values.Length != 3) return Binding.DoNothing;
            Visibility _whenTrue = Visibility.Hidden, _whenFalse = Visibility.Visible;
            if (values.Length == 3 && values[1].ToString().Equals("true")) //取反
            {
                _whenTrue = Visibility.Visible;
                _whenFalse = Visibility.Hidden;
            }
            // A null or unset first value is treated the same as true.
            if (values[0] == null || values[0].Equals(DependencyProperty.UnsetValue)) return _whenTrue;
            // Any non-bool first value counts as false.
            bool v = values[0] is bool && (bool)values[0];
            return v ? _whenTrue : _whenFalse;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
