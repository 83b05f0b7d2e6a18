/*
 * A Button subclass that exposes eight styling values as dependency properties: the cross length
 * and thickness, plus the normal, hover and pressed brushes. It copies each accepted new value
 * into the control's own Resources dictionary, under a key equal to the property name. A value set
 * through the CLR setter or a binding goes into SetValue. The static change callback then checks
 * its runtime type and calls an instance Update method, which writes the resource entry. Every
 * property is registered as object with an empty-string default, so the typed getters convert: the
 * double ones give 0.0 and the brush ones give null until a value of the right type is set.
 */
using System.Windows;
using System.Windows.Media;

namespace quant.Controls
{
    public class CrossButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// 标识 DependencyProperty的依赖关系属性
        /// </summary>
        public static readonly DependencyProperty CrossButtonLengthProperty = DependencyProperty.Register(
            "CrossButtonLength",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnCrossButtonLengthPropertyChanged));

        public static readonly DependencyProperty CrossButtonThicknessProperty = DependencyProperty.Register(
            "CrossButtonThickness",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnCrossButtonThicknessPropertyChanged));

        /// <summary>
        /// Its change callback stores the brush under the NormalForegroundBrush resource key,
        /// through the SolidColorBrush overload of UpdateCrossButtonThicknessProperty.
        /// </summary>
        public static readonly DependencyProperty NormalForegroundBrushProperty = DependencyProperty.Register(
            "NormalForegroundBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnNormalForegroundBrushPropertyChanged));

        public static readonly DependencyProperty HoverBackgroundBrushProperty = DependencyProperty.Register(
            "HoverBackgroundBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnHoverBackgroundBrushPropertyChanged));

        public static readonly DependencyProperty HoverForegroundBrushProperty = DependencyProperty.Register(
            "HoverForegroundBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnHoverForegroundBrushPropertyChanged));

        public static readonly DependencyProperty PressedBackgroundBrushProperty = DependencyProperty.Register(
            "PressedBackgroundBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnPressedBackgroundBrushPropertyChanged));

        public static readonly DependencyProperty PressedBorderBrushProperty = DependencyProperty.Register(
            "PressedBorderBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnPressedBorderBrushPropertyChanged));

        public static readonly DependencyProperty PressedForegroundBrushProperty = DependencyProperty.Register(
            "PressedForegroundBrush",
            typeof(object),
            typeof(CrossButton),
            new PropertyMetadata("", OnPressedForegroundBrushPropertyChanged));
        /// <summary>
        /// 添加 OverrideMetadata 以向依赖关系属性注册格式包含创建绑定的代码 和保存属性值的代码。
        /// </summary>
        static CrossButton()
        {
            // Makes WPF look up a default style keyed by typeof(CrossButton) instead of using
            // Button's, so the control's look comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CrossButton), new FrameworkPropertyMetadata(typeof(CrossButton)));
        }
        /// <summary>
        /// 依赖关系属性发生更改，更新样式
        /// </summary>
        /// <param name="d">属性依赖关系对象</param>
        /// <param name="e">属性依赖关系更改参数</param>
        private static void OnCrossButtonLengthPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The direct cast holds because this callback is registered only for CrossButton
            // properties.
            CrossButton elementFilterItems = (CrossButton)d;

            // Only a boxed double is forwarded; null, a string or any other value leaves the
            // earlier resource entry unchanged.
            if (e.NewValue is double)
            {
                double newText = (double)e.NewValue;
                elementFilterItems.UpdateCrossButtonLengthProperty(newText);
            }
        }

        private static void OnCrossButtonThicknessPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            // Same double filter as the length callback; other values do not touch the
            // CrossButtonThickness resource.
            if (e.NewValue is double)
            {
                double newText = (double)e.NewValue;
                elementFilterItems.UpdateCrossButtonThicknessProperty(newText);
            }
        }

        private static void OnNormalForegroundBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            // Only a SolidColorBrush passes this check, so gradient or image brushes and null are
            // ignored and the previous resource stays.
            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                // Overload resolution picks the SolidColorBrush version by argument type, and that
                // version writes the NormalForegroundBrush key, not the thickness key.
                elementFilterItems.UpdateCrossButtonThicknessProperty(newText);
            }
        }

        private static void OnHoverBackgroundBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            // As with the other brush callbacks, non-SolidColorBrush values leave the
            // HoverBackgroundBrush resource as it was.
            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                elementFilterItems.UpdateHoverBackgroundBrushProperty(newText);
            }
        }

        private static void OnHoverForegroundBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                elementFilterItems.UpdateHoverForegroundBrushProperty(newText);
            }
        }

        private static void OnPressedBackgroundBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                elementFilterItems.UpdatePressedBackgroundBrushProperty(newText);
            }
        }

        private static void OnPressedBorderBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                elementFilterItems.UpdatePressedBorderBrushProperty(newText);
            }
        }

        private static void OnPressedForegroundBrushPropertyChanged(
            DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CrossButton elementFilterItems = (CrossButton)d;

            if (e.NewValue is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush newText = (System.Windows.Media.SolidColorBrush)e.NewValue;
                elementFilterItems.UpdatePressedForegroundBrushProperty(newText);
            }
        }

        /// <summary>
        /// Header交叉按钮长度
        /// </summary>
        public double CrossButtonLength
        {
            get
            {
                object a = GetValue(CrossButtonLengthProperty);
                // Exact type comparison: with the empty-string default this returns 0.0 instead of
                // failing on the unboxing cast below.
                if (a.GetType().Equals(typeof(double)))
                {
                    return (double)a;
                }
                return 0.0;
            }
            set
            {
                // SetValue boxes the double and raises OnCrossButtonLengthPropertyChanged only
                // when it differs from the current value.
                SetValue(CrossButtonLengthProperty, value);
            }
        }

        /// <summary>
        /// Header交叉按钮厚度
        /// </summary>
        public double CrossButtonThickness
        {
            get
            {
                object a = GetValue(CrossButtonThicknessProperty);
                // Same exact-type filter as CrossButtonLength, so an unset thickness reads as 0.0.
                if (a.GetType().Equals(typeof(double)))
                {
                    return (double)a;
                }
                return 0.0;
            }
            set
            {
                SetValue(CrossButtonThicknessProperty, value);
            }
        }

        /// <summary>
        /// 一般前景笔刷
        /// </summary>
        public SolidColorBrush NormalForegroundBrush
        {
            get
            {
                // The as cast yields null for the empty-string default and for any value that is
                // not a SolidColorBrush.
                return GetValue(NormalForegroundBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(NormalForegroundBrushProperty, value);
            }
        }

        /// <summary>
        /// 鼠标悬停时背景笔刷
        /// </summary>
        public SolidColorBrush HoverBackgroundBrush
        {
            get
            {
                return GetValue(HoverBackgroundBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(HoverBackgroundBrushProperty, value);
            }
        }

        /// <summary>
        /// 鼠标悬停时前景笔刷
        /// </summary>
        public SolidColorBrush HoverForegroundBrush
        {
            get
            {
                return GetValue(HoverForegroundBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(HoverForegroundBrushProperty, value);
            }
        }

        /// <summary>
        /// 鼠标按下时背景笔刷
        /// </summary>
        public SolidColorBrush PressedBackgroundBrush
        {
            get
            {
                return GetValue(PressedBackgroundBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(PressedBackgroundBrushProperty, value);
            }
        }

        /// <summary>
        /// 鼠标按下时外边框笔刷
        /// </summary>
        public SolidColorBrush PressedBorderBrush
        {
            get
            {
                return GetValue(PressedBorderBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(PressedBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// 鼠标按下时前景笔刷
        /// </summary>
        public SolidColorBrush PressedForegroundBrush
        {
            get
            {
                return GetValue(PressedForegroundBrushProperty) as SolidColorBrush;
            }
            set
            {
                SetValue(PressedForegroundBrushProperty, value);
            }
        }

        /// <summary>
        /// 应用Style样式是调用改方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void UpdateCrossButtonLengthProperty(double length)
        {
            // The indexer adds or replaces the entry, so DynamicResource references that resolve
            // through this control's Resources by this key pick up the new length.
            Resources["CrossButtonLength"] = length;
        }

        private void UpdateCrossButtonThicknessProperty(double length)
        {
            Resources["CrossButtonThickness"] = length;
        }

        private void UpdateCrossButtonThicknessProperty(System.Windows.Media.SolidColorBrush brush)
        {
            // Stores the brush under NormalForegroundBrush even though the method name mentions
            // thickness.
            Resources["NormalForegroundBrush"] = brush;
        }

        private void UpdateHoverBackgroundBrushProperty(System.Windows.Media.SolidColorBrush brush)
        {
            Resources["HoverBackgroundBrush"] = brush;
        }

        private void UpdateHoverForegroundBrushProperty(System.Windows.Media.SolidColorBrush brush)
        {
            Resources["HoverForegroundBrush"] = brush;
        }

        private void UpdatePressedBackgroundBrushProperty(System.Windows.Media.SolidColorBrush brush)
        {
            Resources["PressedBackgroundBrush"] = brush;
        }

        private void UpdatePressedBorderBrushProperty(System.Windows.Media.SolidColorBrush brush)
        {
            Resources["PressedBorderBrush"] = brush;
        }

        private void UpdatePressedForegroundBrushProperty(System.Windows.Media.SolidColorBrush brush)
        {
            // Like the other Update methods, this adds or replaces one entry and never removes it.
            Resources["PressedForegroundBrush"] = brush;
        }
    }
}
