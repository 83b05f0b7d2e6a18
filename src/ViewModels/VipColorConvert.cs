/*
 * Multi-binding converter that picks a brush from a VIP level. It expects four values: an int
 * level and three color strings for the low, middle and high tiers.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace quant.ViewModels
{
    class VipColorConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length != 4) return Binding.DoNothing;
            // A null or unset level yields a transparent brush.
            if (values[0] == null || values[0].Equals(DependencyProperty.UnsetValue)) return new BrushConverter().ConvertFrom("Transparent") as SolidColorBrush;
            // This is a direct cast, so the level must be bound as an int.
            int level = (int)values[0];
            string color1 = (string)values[1];
            string color2 = (string)values[2];
            string color3 = (string)values[3];
            // Levels below 2 use the first color, exactly 2 uses the second, and anything higher
            // uses the third. For example, 0 gives color1 and 5 gives color3.
            if (level < 2) return new BrushConverter().ConvertFrom(color1) as SolidColorBrush;
            if (level == 2) return new BrushConverter().ConvertFrom(color2) as SolidColorBrush;
            return new BrushConverter().ConvertFrom(color3) as SolidColorBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
