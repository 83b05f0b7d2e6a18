/*
 * A Button-derived control whose template's inner button either forwards this control's Command
 * and CommandParameter or, when no Command is set, opens a preview window for a BitmapImage
 * Source. The preview shrinks the image to fit within 1000 by 700 pixels and places it on a
 * Canvas. The mouse wheel zooms it between 0.2 and 4 times. One static window is shared by every
 * instance, so opening a preview closes any earlier one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using quant.Utils;

namespace quant.Controls
{
    /// <summary>
    /// PreviewableImage.xaml 的交互逻辑
    /// </summary>
    public class PreviewableImage : Button
    {
        /// <summary>
        /// Typed as object so any value can be bound, but only a BitmapImage opens the preview.
        /// </summary>
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        static PreviewableImage()
        {
            // Registered in the static constructor because SourceProperty is a static readonly
            // field that is assigned here rather than where it is declared.
            PreviewableImage.SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(PreviewableImage));
            // Makes the control look up its default style by its own type instead of inheriting
            // Button's style, so its template can supply the inner part named "Button".
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewableImage), new FrameworkPropertyMetadata(typeof(PreviewableImage)));
        }

        /// <summary>
        /// Static, so it is shared across every PreviewableImage; it holds the open preview, or
        /// null once that preview starts closing.
        /// </summary>
        private static Window window;
        public static readonly DependencyProperty SourceProperty;
        private Button button;

        /// <summary>
        /// With a Command set, the inner template button binds Command and CommandParameter to this
        /// control's own properties; otherwise a click opens a preview of Source when it is a BitmapImage.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a Button named "Button", because the calls below use it
            // without a null check.
            this.button = this.GetTemplateChild("Button") as Button;
            // The choice is made once, when the template is applied, so a Command assigned later
            // does not replace the preview command.
            if(this.Command != null)
            {
                // Binding with this control as the source keeps the inner button in step if
                // Command changes afterwards.
                this.button.SetBinding(Button.CommandProperty, new Binding { Path = new PropertyPath("Command"), Source = this });
                if (this.CommandParameter != null)
                    this.button.SetBinding(Button.CommandParameterProperty, new Binding { Path = new PropertyPath("CommandParameter"), Source = this });
            }
            else
            {
                this.button.Command = new RelayCommand(() =>
                {
                    var image = this.Source as BitmapImage;
                    if (image != null)
                    {
                        // Closing the previous window fires its Closing handler, which clears the
                        // field before the new window is assigned.
                        if(window != null)
                            window.Close();
                        var maxWidth = 1000;
                        var maxHeight = 700;
                        var cW = image.PixelWidth;
                        var cH = image.PixelHeight;
                        // Width is capped first and then height, each keeping the aspect ratio:
                        // 2000x1000 gives p=2 and becomes 1000x500, while 800x1400 passes the
                        // width check and then becomes 400x700.
                        if (cW > maxWidth)
                        {
                            double p = cW / (double)maxWidth;
                            cW = maxWidth;
                            cH = (int)(cH / p);
                        }
                        if(cH > maxHeight)
                        {
                            double p = cH / (double)maxHeight;
                            cH = maxHeight;
                            cW = (int)(cW / p);
                        }
                        window = new Window
                        {
                            Width = cW,
                            Height = cH,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen
                        };
                        // Clears the shared field so that a later click does not call Close on a
                        // window that is already closed.
                        window.Closing += (object sender, CancelEventArgs e1) =>
                        {
                            window = null;
                        };
                        var img = new Image
                        {
                            Width = cW,
                            Height = cH,
                            Source = image
                        };
                        var canvas = new Canvas();
                        Canvas.SetLeft(img, 0);
                        Canvas.SetTop(img, 0);
                        canvas.Children.Add(img);
                        // Per-window state read by both handlers below: the zoom factor, the base
                        // size at factor 1, and multipliers applied to the centering offsets while
                        // zoomed in.
                        canvas.Tag = new double[]{
                            1,            //0 缩放比例
                            cW, //1 原始宽度
                            cH, //2 原始高度
                            1,     //3 左偏移比例
                            1      //4 上偏移比例
                        };
                        window.Content = canvas;
                        // Re-centers the image whenever the window is resized, using the canvas's
                        // new ActualWidth and ActualHeight.
                        canvas.SizeChanged += (object sender, SizeChangedEventArgs e) =>
                        {
                            var canvas1 = sender as Canvas;
                            var img1 = canvas1.Children[0] as Image;
                            var canvasTag = (double[])canvas1.Tag;
                            var sc = canvasTag[0];
                            var w = canvasTag[1];
                            var h = canvasTag[2];
                            var lp = canvasTag[3];
                            var tp = canvasTag[4];

                            if (sc > 1)
                            {
                                // The offset is half the free space, so when the image is wider
                                // than the canvas it goes negative and the image overflows equally
                                // on both sides.
                                Canvas.SetLeft(img1, (canvas1.ActualWidth - img1.Width) / 2 * lp);
                                Canvas.SetTop(img1, (canvas1.ActualHeight - img1.Height) / 2 * tp);
                            }
                            else
                            {
                                Canvas.SetLeft(img1, (canvas1.ActualWidth - img1.Width) / 2);
                                Canvas.SetTop(img1, (canvas1.ActualHeight - img1.Height) / 2);
                            }
                        };
                        canvas.MouseWheel += (object sender, MouseWheelEventArgs e) => {
                            var canvas1 = sender as Canvas;
                            var tag = (double[])canvas1.Tag;
                            var sc = tag[0];
                            var w = tag[1];
                            var h = tag[2];
                            var lp = tag[3];
                            var tp = tag[4];

                            // Each wheel event changes the factor by 0.1, whatever the size of
                            // Delta; from 1.0 one step up gives 1.1, so a 1000x500 base becomes
                            // 1100x550.
                            if (e.Delta > 0)
                                sc += 0.1;  //放大10%
                            else
                                sc -= 0.1;//缩小10%
                            // Clamps the factor to the range 0.2 to 4 before it is stored back in
                            // the tag.
                            sc = sc <= 0.2 ? 0.2 : sc;
                            sc = sc >= 4 ? 4 : sc;
                            tag[0] = sc;
                            var imgTemp = canvas1.Children[0] as Image;
                            // Size is always recomputed from the stored base size, so each step
                            // scales the original dimensions and not the previous width.
                            imgTemp.Width = w * sc;
                            imgTemp.Height = h * sc;

                            if (sc > 1)
                            {
                                Canvas.SetLeft(imgTemp, (canvas1.ActualWidth - imgTemp.Width) / 2 * lp);
                                Canvas.SetTop(imgTemp, (canvas1.ActualHeight - imgTemp.Height) / 2 * tp);
                            }
                            else
                            {
                                // At or below the original size, the offset multipliers go back to
                                // 1 and the image is simply centered.
                                tag[3] = tag[4] = 1;
                                Canvas.SetLeft(imgTemp, (canvas1.ActualWidth - imgTemp.Width) / 2);
                                Canvas.SetTop(imgTemp, (canvas1.ActualHeight - imgTemp.Height) / 2);
                            }
                        };
                        window.Show();
                    }
                });
            }
        }
    }
}
