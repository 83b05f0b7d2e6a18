/*
 * Turns an emptiness test on the first bound value into a Visibility. By default an empty value
 * (null, unset, an empty string, or an enumerable with no items) gives Hidden and anything else
 * gives Visible. With three values whose second has the text "true", the two results swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace quant.ViewModels
{
    class NullToVisibleConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any count other than one or three leaves the target unchanged through
            // Binding.DoNothing.
            if (values.Length != 1 && values.Length != 3)
            {
                return Binding.DoNothing;
            }

            Visibility enVisible = Visibility.Hidden;
            Visibility enInvisible = Visibility.Visible;

            // The text comparison is case-sensitive, so a boxed bool true, whose ToString is
            // "True", does not cause the swap. The third value is never read.
            if (values.Length == 3 && values[1].ToString().Equals("true"))
            {
                enVisible = Visibility.Visible;
                enInvisible = Visibility.Hidden;
            }

            if (values[0] == null || values[0].Equals(DependencyProperty.UnsetValue))
            {
                return enVisible;
            }
            if (values[0] is string && string.IsNullOrEmpty((string)values[0]))
            {
                return enVisible;
            }
            IEnumerable collect = values[0] as IEnumerable;
            if (collect != null)
            {
                // The loop returns on the first item, so any non-empty enumerable counts as
                // present.
                foreach (object item in collect)
                {
                    return enInvisible;
                }
                return enVisible;
            }

            return enInvisible;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
