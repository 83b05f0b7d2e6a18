/*
 * Picks one of two heights for a multi-binding: the first bound value decides whether the second
 * (source) or the third (target) height is returned. Each height may arrive as a double or as a
 * string to parse; any other value ends up as 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace quant.ViewModels
{
    class BooleanToZeroHeightConverter : IMultiValueConverter
    {
        /// <summary>
        /// Bool 首个参数表明是否转换
        /// Double 第二个参数用于是否转换的原始高度
        /// Double 第三个参数是转换后的高度
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any count other than three gives NaN, which WPF treats as automatic sizing for a
            // Height.
            if (values == null || values.Length != 3)
            {
                return Double.NaN;
            }
            // The as cast gives null for anything that is not a bool, such as an unset value. Null
            // is handled like false below, so the source height is used.
            bool? collapse = values[0] as bool?;
            double sourceHeight = Double.NaN;
            double targetHeight = Double.NaN;

            if (values[1] is double)
            {
                sourceHeight = (double)values[1];
            }
            else
            {
                // For a non-string the as cast passes null, and TryParse sets sourceHeight to 0,
                // overwriting the NaN default. For example, "120" gives 120.0 and "abc" gives 0.
                double.TryParse(values[1] as string, out sourceHeight);
            }

            if (values[2] is double)
            {
                targetHeight = (double)values[2];
            }
            else
            {
                double.TryParse(values[2] as string, out targetHeight);
            }

            // Example: {true, 200.0, "0"} returns 0, and {false, 200.0, "0"} returns 200.
            return collapse == true ? targetHeight : sourceHeight;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
