/*
 * On load, the Keras workstation view passes its output RichTextBox to the view model and tints
 * the output title bar while that box has keyboard focus. It also keeps the editor grid's third
 * row between a fixed minimum height and a maximum that follows the grid's height, both on load
 * and on every height change.
 */
using System;
using quant.Utils;
using quant.ViewModels.AI;
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.AI
{
    /// <summary>
    /// AIKerasWorkStationView.xaml 的交互逻辑
    /// </summary>
    public partial class AIKerasWorkStationView : UserControl
    {
        public AIKerasWorkStationView()
        {
            InitializeComponent();

            this.Loaded += AIKerasWorkStationView_Loaded;
        }        

        private void AIKerasWorkStationView_Loaded(object sender, RoutedEventArgs e)
        {
            AIKerasWorkStationViewModel vm = this.DataContext as AIKerasWorkStationViewModel;
            if(vm != null)
            {
                // Skipped when the DataContext is not an AIKerasWorkStationViewModel, so the view
                // model then never receives the output box.
                vm.OutputRichTextBox = this.OutputRichTextBox;
            }

            OutputRichTextBox.IsKeyboardFocusedChanged += OutputRichTextBox_IsKeyboardFocusedChanged;
            this.EditorWrapperGrid.SizeChanged += EditorWrapperGrid_SizeChanged;

            // 设置分割条最高容量
            if(this.EditorWrapperGrid.RowDefinitions.Count == 3)
            {
                // MaxHeight is the grid height minus 160, floored at 0, so a 600-high grid lets
                // the row grow to 440.
                this.EditorWrapperGrid.RowDefinitions[2].MaxHeight = Math.Max(0, this.EditorWrapperGrid.ActualHeight - 160);
                this.EditorWrapperGrid.RowDefinitions[2].MinHeight = 40;
            }
        }

        private void EditorWrapperGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the load-time limits whenever the grid's height changes, so the cap
            // follows resizing; width-only changes are ignored.
            if(e.HeightChanged && this.EditorWrapperGrid.RowDefinitions.Count == 3)
            {
                this.EditorWrapperGrid.RowDefinitions[2].MaxHeight = Math.Max(0, this.EditorWrapperGrid.ActualHeight - 160);
                this.EditorWrapperGrid.RowDefinitions[2].MinHeight = 40;
            }
        }

        private void OutputRichTextBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the box gains keyboard focus, which picks the highlight
            // colour; losing focus restores the neutral one.
            if((bool)e.NewValue)
            {
                this.OutputTitleBar.Background = Utils.Utils.GetBrushFromString("#b7dff0");
                return;
            }
            this.OutputTitleBar.Background = Utils.Utils.GetBrushFromString("#f4f4f4");
        }
    }
}
