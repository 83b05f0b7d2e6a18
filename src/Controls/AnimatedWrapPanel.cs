/*
 * Lays children out left to right, starting a new row when the next child would pass the available
 * width, and moves each child to its slot by animating a TranslateTransform instead of arranging
 * it there. MeasureOverride sizes the wrapped rows, and ArrangeOverride repeats the same wrap walk
 * over the DesiredSize values that measure produced. Newly shown children fly in from the mouse
 * pointer, and isFirstInsert carries that state between arrange passes.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media;
namespace quant.Controls
{
    class AnimatedWrapPanel : StackPanel
    {
        /// <summary>
        /// 计算自身大小
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            double totalHeight = 0;
            double lineWidth = 0;
            double lineHeight = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(infiniteSize);
                // Example with width 100 and children 40×10, 40×20 and 40×15: the third child
                // would reach 120, so the row of height 20 closes and the third child starts row
                // two, for a total height of 35.
                if (lineWidth + child.DesiredSize.Width > availableSize.Width)
                {
                    totalHeight += lineHeight;
                    lineWidth = 0;
                    lineHeight = 0;
                }
                lineWidth += child.DesiredSize.Width;
                if (child.DesiredSize.Height > lineHeight)
                {
                    lineHeight = child.DesiredSize.Height;
                }
            }
            totalHeight += lineHeight;
            Size resultSize = new Size();
            // An infinite dimension reports the content size, and a finite one is returned whole,
            // so the panel takes all the space it is offered.
            resultSize.Width = double.IsPositiveInfinity(availableSize.Width) ? lineWidth : availableSize.Width;
            resultSize.Height = double.IsPositiveInfinity(availableSize.Height) ? totalHeight : availableSize.Height;
            return resultSize;
        }
        /// <summary>
        /// Reset to true whenever the panel is empty, so the next lone first child also flies in
        /// even though its slot is the origin.
        /// </summary>
        private bool isFirstInsert = true;
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children == null || Children.Count == 0)
            {
                isFirstInsert = true;
                return finalSize;
            }
            TranslateTransform transform = null;
            double totalWidth = 0;
            double totalHeight = 0;
            double lineHeight = 0;
            foreach (UIElement child in Children)
            {
                transform = child.RenderTransform as TranslateTransform;
                if (transform == null)
                {
                    child.RenderTransformOrigin = new Point(0, 0);
                    transform = new TranslateTransform();
                    child.RenderTransform = transform;
                }
                //计算偏移后的下一个总宽度
                if (totalWidth + child.DesiredSize.Width > finalSize.Width)
                {
                    totalHeight += lineHeight;
                    totalWidth = 0;
                    lineHeight = 0;
                } 
                //补计算一步元素位置
                child.Arrange(new Rect(0, 0, child.DesiredSize.Width, child.DesiredSize.Height));
                // Every child is arranged at (0,0), so only these 500 ms ease-out X and Y
                // animations place it in its slot.
                DoubleAnimation animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(500))
                {
                    EasingFunction = new CubicEase()
                    {
                        EasingMode = EasingMode.EaseOut
                    }
                };
                var ps = Mouse.GetPosition(this);
                bool isExtra=false;
                // A transform still at the origin means the child has not moved yet. It starts
                // from the pointer if its slot is elsewhere or it is the panel's lone first child.
                // Otherwise From stays unset and the child animates from its current offset.
                if (transform.X == 0 && transform.Y == 0)
                {
                    //是第一次且仅插入1个元素（第一行的第一个）
                    if (isFirstInsert && Children.Count == 1 && totalWidth == 0 && totalHeight == 0)
                    {
                        isFirstInsert = false;
                        isExtra = true;
                    }
                    //初次挂载(非第一个),存在偏移
                    else if (totalWidth != 0 || totalHeight != 0)
                    {
                        isExtra = true;
                    }
                }
                //生成一个补偿动画,逻辑=如果满足「偏移是第一次发生」则为动画增加一个初始值
                if (isExtra)
                {
                    // Subtracting half the child's size from the pointer position centres the
                    // child on the pointer.
                    animation.From = ps.X - child.DesiredSize.Width / 2;
                }
                animation.To = totalWidth;
                transform.BeginAnimation(TranslateTransform.XProperty, animation, HandoffBehavior.Compose);
                if (isExtra)
                {
                    animation.From = ps.Y - child.DesiredSize.Height / 2;
                }
                animation.To = totalHeight;
                transform.BeginAnimation(TranslateTransform.YProperty, animation, HandoffBehavior.Compose);
                totalWidth += child.DesiredSize.Width;
                if (child.DesiredSize.Height > lineHeight)
                {
                    lineHeight = child.DesiredSize.Height;
                }
            }
            return finalSize;
        }
    }
}
