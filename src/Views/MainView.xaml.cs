/*
 * Keeps the top navigation layout in step with MainViewModel. On load it finds the content grid
 * and the separator by name, subscribes to PropertyChanged, and applies the current state.
 * IsTopNavEnabled collapses or restores the top rows. ActiveTopTabIndex slides the separator to
 * its tab in 100 ms, or instantly right after a MoveTopNavWithoutAnimationOnce notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using quant.Utils;
using System.Windows.Controls;

namespace quant.Views
{
    public partial class MainView : UserControl
    {
        private Grid contentGrid;
        private TextBlock topActiveNavSeparator;
        /// <summary>
        /// One-shot flag: it is set by MoveTopNavWithoutAnimationOnce and cleared after the next
        /// tab move.
        /// </summary>
        private bool isMoveWithoutAnimation = false;

        private ViewModels.MainViewModel dataContext;

        public MainView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            contentGrid = (Grid)this.FindName("ContentGrid");
            topActiveNavSeparator = (TextBlock)this.FindName("TopActiveNavSeparator");

            // The cast expects a MainViewModel when Loaded fires; until then these fields stay
            // null, so the layout helpers cannot run earlier.
            dataContext = (ViewModels.MainViewModel)this.DataContext;
            dataContext.PropertyChanged += Dc_PropertyChanged;

            SetGridLayout(dataContext.IsTopNavEnabled);
            MoveTopActiveSeparator(dataContext.ActiveTopTabIndex, 0);
        }

        private void Dc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsTopNavEnabled"))
            {
                // The value is read back by reflection using the property name carried by the
                // event.
                SetGridLayout((bool)dataContext.GetType().GetProperty(e.PropertyName).GetValue(dataContext, null));
            }
            else if (e.PropertyName.Equals("ActiveTopTabIndex"))
            {
                var index = (int)dataContext.GetType().GetProperty(e.PropertyName).GetValue(dataContext, null);
                MoveTopActiveSeparator(index, isMoveWithoutAnimation ? 0 : 100);

                // Clearing the flag makes only one move skip the animation.
                isMoveWithoutAnimation = false;
            }
            else if (e.PropertyName.Equals("MoveTopNavWithoutAnimationOnce"))
            {
                isMoveWithoutAnimation = true;
            }
        }

        private void SetGridLayout(bool isTopNavEnabled)
        {
            if (!isTopNavEnabled)
            {
                // Hiding collapses both the nav row and the thin row under it; showing sizes row 0
                // to its content and row 1 to 1 unit.
                contentGrid.RowDefinitions[0].Height = new GridLength(0);
                contentGrid.RowDefinitions[1].Height = new GridLength(0);
            }
            else
            {
                contentGrid.RowDefinitions[0].Height = GridLength.Auto;
                contentGrid.RowDefinitions[1].Height = new GridLength(1);
            }
        }

        private void MoveTopActiveSeparator(int index, int milliseconds)
        {
            // Each tab is 120 units wide, so index 2 moves the separator to 240. Starting From the
            // current position lets an interrupted slide continue smoothly, and a 0 ms duration
            // jumps straight there.
            topActiveNavSeparator.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation
            {
                From = Canvas.GetLeft(topActiveNavSeparator),
                To   = index * 120,
                Duration = TimeSpan.FromMilliseconds(milliseconds)
            });
        }
    }
}
