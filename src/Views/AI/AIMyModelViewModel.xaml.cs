/*
 * Code-behind for a rename text box. Whenever the box loads visible or becomes visible, it gets
 * focus and the name before its last dot is selected. When focus leaves, or Enter is typed, the
 * current text is written by reflection into the DataContext property whose name is the Text
 * binding's path.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;

namespace quant.Views.AI
{
    /// <summary>
    /// AIMyModelViewModel.xaml
    /// </summary>
    public partial class AIMyModelViewModel : UserControl
    {

        public AIMyModelViewModel()
        {
            InitializeComponent();
        }

        private void SelectFileName(TextBox tb)
        {
            tb.Focus();
            // For example, "model.v2.json" selects "model.v2", a name without a dot is selected
            // whole, and ".cfg" selects nothing.
            var extension = tb.Text ?? "";
            int selectEnd = extension.LastIndexOf(".");
            selectEnd = selectEnd < 0 ? extension.Length : selectEnd;
            tb.Select(0, selectEnd);
        }

        private void RenamedTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // A box that loads hidden is skipped here; IsVisibleChanged selects its text once it
            // is shown.
            if (tb != null && tb.Visibility == Visibility.Visible)
            {
                SelectFileName(tb);
            }
        }

        private void RenamedTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // NewValue carries the boxed new IsVisible value, so only a change to true selects the
            // text.
            bool? visible = e.NewValue as bool?;
            if (tb != null && visible == true)
            {
                SelectFileName(tb);
            }
        }

        private void RenamedTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && tb.DataContext != null)
            {
                // When the box has no Text binding, or the binding has no path, the handler exits
                // without writing anything.
                BindingExpression exp = BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
                if (exp != null)
                {
                    if (exp.ParentBinding != null)
                    {
                        if (exp.ParentBinding.Path != null)
                        {
                            if (exp.ParentBinding.Path.Path != null)
                            {
                                string path = exp.ParentBinding.Path.Path;
                                // The whole path is looked up as one property name on the
                                // DataContext's type, so a dotted or indexed path finds no
                                // property and nothing is written. The property must accept a
                                // string for SetValue to succeed.
                                PropertyInfo pi = tb.DataContext.GetType().GetProperty(path);
                                if (pi != null)
                                {
                                    pi.SetValue(tb.DataContext, tb.Text);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RenamedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && tb.DataContext != null)
            {
                // Enter arrives as text holding a single carriage return, which encodes to one
                // UTF-8 byte. Any other input is left to the box.
                byte[] bytes = Encoding.UTF8.GetBytes(e.Text);
                if(bytes.Length == 1 && bytes[0] == Convert.ToInt32(Convert.ToChar(0x0D)))
                {
                    BindingExpression exp = BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
                    if (exp != null)
                    {
                        if (exp.ParentBinding != null)
                        {
                            if (exp.ParentBinding.Path != null)
                            {
                                if (exp.ParentBinding.Path.Path != null)
                                {
                                    string path = exp.ParentBinding.Path.Path;
                                    PropertyInfo pi = tb.DataContext.GetType().GetProperty(path);
                                    if (pi != null)
                                    {
                                        // This is the same reflection write as on focus loss, so
                                        // pressing Enter commits the name without leaving the box.
                                        pi.SetValue(tb.DataContext, tb.Text);
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
    }
}
