/*
 * Shows one indicator function as a card: a header with the function's category split over two
 * text lines, and a body that renders the function's pattern as plain text with an editor in place
 * of each parameter. OnApplyTemplate fetches the named template parts, builds the context menu and
 * the hover popup, wires the mouse handlers and then renders the current state; the two
 * property-changed callbacks re-render when IsActive or IndicatorFunction change later. Edits flow
 * from ComboBox selection or TextBox focus loss into UpdateParam, which writes the value into the
 * IndicatorParam, flags bad numbers and runs ChangeCommand. One popup is shared between the card's
 * description and the focused text box's parameter description.
 */
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;

namespace quant.Controls
{
    class IndicatorCell : Control
    {
        /// <summary>
        /// Registered as object with an empty-string default; the typed getter maps every non-bool
        /// value to false, so a new cell starts inactive.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive",
            typeof(object),
            typeof(IndicatorCell),
            new PropertyMetadata("", OnIsActivePropertyChanged)
        );

        /// <summary>
        /// Executed with a null parameter by the PreviewMouseDown handler, so any button pressed
        /// anywhere over the cell runs it, including presses on the parameter editors.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(
            "ClickCommand",
            typeof(object),
            typeof(IndicatorCell)
        );

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            "CloseCommand",
            typeof(object),
            typeof(IndicatorCell)
        );

        /// <summary>
        /// Executed by UpdateParam with the whole IndicatorFunction as parameter, only after a
        /// parameter value has changed.
        /// </summary>
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register(
            "ChangeCommand",
            typeof(object),
            typeof(IndicatorCell)
        );

        /// <summary>
        /// The default is an empty string, which the typed getter turns into null;
        /// RefreshFunctionState renders no parameters while it is null.
        /// </summary>
        public static readonly DependencyProperty IndicatorFunctionProperty = DependencyProperty.Register(
            "IndicatorFunction",
            typeof(object),
            typeof(IndicatorCell),
            new PropertyMetadata("", OnIndicatorFunctionPropertyChanged)
        );

        /// <summary>
        /// Built once by InitPopup as a Border holding a TextBlock; ShowPopup reaches the text
        /// through exactly that tree, so both must change together.
        /// </summary>
        private Popup popup;

        private Border mainBorder;
        private Grid headerGrid;
        private TextBlock headerTextBlock1;
        private TextBlock headerTextBlock2;
        private WrapPanel contentWrapper;
        private ScrollViewer scrollWrapper;
        private CrossButton closeButton;
        /// <summary>
        /// The parameter TextBox that holds keyboard focus, or null; MouseEnter uses it to reopen
        /// the popup over that box with its current text instead of the indicator description.
        /// </summary>
        private Control focusedControl;
        private ContextMenu contextMenu;

        /// <summary>
        /// Points the default style key at this type so the theme style for IndicatorCell, whose
        /// template provides the named parts, is applied.
        /// </summary>
        static IndicatorCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IndicatorCell),
                new FrameworkPropertyMetadata(typeof(IndicatorCell))
            );
        }

        /// <summary>
        /// Non-bool values of NewValue are treated as false, matching the getter.
        /// </summary>
        private static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorCell)d).UpdateIsActiveProperty(e.NewValue is bool && (bool)e.NewValue);
        }

        /// <summary>
        /// The as-cast turns the empty-string default or any other non-IndicatorFunction value into
        /// null, which RefreshFunctionState renders as an empty body.
        /// </summary>
        private static void OnIndicatorFunctionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorCell)d).UpdateIndicatorFunctionProperty(e.NewValue as IndicatorFunction);
        }
        // TextBox 数字键盘输入验证
        private static void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks a keystroke whose text has any character other than digits, '.' or '-': "5"
            // passes, "a" is rejected. Sequences such as "1.2.3" can still be typed; UpdateParam's
            // TryParse turns those into NaN.
            Regex re = new Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        public bool IsActive
        {
            get
            {
                object val = GetValue(IsActiveProperty);
                return val is Boolean && (Boolean)val;
            }
            set { SetValue(IsActiveProperty, value); }
        }

        public ICommand ClickCommand
        {
            get { return GetValue(ClickCommandProperty) as ICommand; }
            set { SetValue(ClickCommandProperty, value); }
        }

        public ICommand CloseCommand
        {
            get { return GetValue(CloseCommandProperty) as ICommand; }
            set { SetValue(CloseCommandProperty, value); }
        }

        public ICommand ChangeCommand
        {
            get { return GetValue(ChangeCommandProperty) as ICommand; }
            set { SetValue(ChangeCommandProperty, value); }
        }

        public IndicatorFunction IndicatorFunction
        {
            get { return GetValue(IndicatorFunctionProperty) as IndicatorFunction; }
            set { SetValue(IndicatorFunctionProperty, value); }
        }

        /// <summary>
        /// Parts are fetched with as-casts and then dereferenced, so a template lacking
        /// ContainerBorder, ScrollWrapper or CloseButton of those types throws
        /// NullReferenceException here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            mainBorder = GetTemplateChild("ContainerBorder") as Border;
            mainBorder.Focusable = true;
            headerGrid = GetTemplateChild("Header") as Grid;
            headerTextBlock1 = GetTemplateChild("HeaderText1") as TextBlock;
            headerTextBlock2 = GetTemplateChild("HeaderText2") as TextBlock;
            contentWrapper = GetTemplateChild("ContentWrapper") as WrapPanel;
            scrollWrapper = GetTemplateChild("ScrollWrapper") as ScrollViewer;
            closeButton = GetTemplateChild("CloseButton") as CrossButton;

            // Must follow the part lookups, because InitContextMenu attaches the menu to
            // mainBorder and skips it while that is null.
            InitContextMenu();
            InitPopup();

            scrollWrapper.PreviewMouseWheel += ScrollWrapper_PreviewMouseWheel;

            closeButton.PreviewMouseLeftButtonDown += CloseButton_PreviewMouseLeftButtonDown;
            this.MouseEnter += IndicatorCell_MouseEnter;
            this.MouseLeave += IndicatorCell_MouseLeave;
            this.PreviewMouseDown += IndicatorCell_PreviewMouseDown;

            // Values set before the template existed were skipped by the null checks in both
            // refresh methods, so they are rendered now.
            RefreshActiveState();
            RefreshFunctionState();

            // The view model is told the view is ready only after all parts are wired and the
            // state rendered.
            if (this.DataContext is IViewModel vm)
            {
                vm.OnViewReady(this);
            }
        }

        private void CloseButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HidePopup();
        }

        /// <summary>
        /// When the parameter content is shorter than the viewport there is nothing to scroll, so
        /// the event is swallowed and a fresh bubbling MouseWheel is raised on the ScrollViewer's
        /// parent, letting an outer container scroll. Example: content 40 px tall in a 60 px viewer
        /// is forwarded; content 80 px tall is left to the viewer.
        /// </summary>
        private void ScrollWrapper_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (contentWrapper.ActualHeight < scrollWrapper.ActualHeight)
            {
                e.Handled = true;
                MouseWheelEventArgs mww_arg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                mww_arg.RoutedEvent = UIElement.MouseWheelEvent;
                mww_arg.Source = sender;
                // Parent is the logical parent, cast to UIElement before raising the copy.
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(mww_arg);
            }
        }

        private void IndicatorCell_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(ClickCommand!=null)
                ClickCommand.Execute(null);
        }

        /// <summary>
        /// Only inactive cells drop back to grey; active cells keep the highlight set by
        /// RefreshActiveState. The popup is hidden in both cases, including one that was following
        /// a focused text box.
        /// </summary>
        private void IndicatorCell_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
                headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
                closeButton.Visibility = Visibility.Collapsed;
            }
            HidePopup();
        }

        /// <summary>
        /// Inactive cells get a hover highlight and show the close button. The popup shows the name
        /// and the description, or a fixed fallback when the description is empty; with a focused
        /// parameter box the popup reopens at that box and keeps its text, because a null tip
        /// leaves the text unchanged.
        /// </summary>
        private void IndicatorCell_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#b3daec");
                headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#e0ecf1");
                closeButton.Visibility = Visibility.Visible;
            }

            if (focusedControl == null)
            {
                string tooltip = "";
                tooltip += "指标：" + IndicatorFunction.Name + "\n";
                tooltip += "描述：" + (String.IsNullOrEmpty(IndicatorFunction.Description) ? "暂无描述" : IndicatorFunction.Description);
                ShowPopup(this, tooltip);
            }
            else
            {
                ShowPopup(focusedControl, null);
            }
        }

        /// <summary>
        /// Re-reads IsActive through the getter, so any non-bool value is rendered as inactive.
        /// </summary>
        private void UpdateIsActiveProperty(bool isActive)
        {
            RefreshActiveState();
        }

        private void UpdateIndicatorFunctionProperty(IndicatorFunction func)
        {
            RefreshFunctionState();
        }

        /// <summary>
        /// Does nothing before the template is applied. Active cells get a blue border and header
        /// with the close button shown; inactive ones get grey with it collapsed, which the hover
        /// handlers then vary only for inactive cells.
        /// </summary>
        private void RefreshActiveState()
        {
            if (mainBorder != null && headerGrid != null)
            {
                if (IsActive)
                {
                    mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#87c2dc");
                    headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#b3daec");
                    closeButton.Visibility = Visibility.Visible;
                }
                else
                {
                    mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
                    headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
                    closeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A null headerTextBlock1 means the template has not been applied yet; OnApplyTemplate
        /// calls this again once it has.
        /// </summary>
        private void RefreshFunctionState()
        {
            if(headerTextBlock1 != null)
            {
                contentWrapper.Children.Clear();
                if (IndicatorFunction == null)
                    return;
                Style comboBoxStyle = FindResource("ComboBoxFlatStyle") as Style;
                // A null or empty category shows a fixed two-line label instead of splitting.
                if (string.IsNullOrEmpty(IndicatorFunction.Category))
                {
                    headerTextBlock1.Text = "用户";
                    headerTextBlock2.Text = "指标";
                }
                else
                {
                    // The last two characters go to the second line and the rest to the first:
                    // "ABCD" gives "AB" and "CD". A one-character category makes Length - 2
                    // negative and Substring throws ArgumentOutOfRangeException.
                    headerTextBlock1.Text = IndicatorFunction.Category.Substring(0, IndicatorFunction.Category.Length - 2);
                    headerTextBlock2.Text = IndicatorFunction.Category.Substring(IndicatorFunction.Category.Length - 2);
                }

                // contentWrapper was cleared above, so each call rebuilds a single copy of the
                // pattern.
                Dictionary<string, IndicatorParam> paramMap = new Dictionary<string, IndicatorParam>();
                // Keys carry the brackets so they match pattern terms directly; two parameters
                // with the same name make Add throw.
                foreach (IndicatorParam param in IndicatorFunction.Params)
                {
                    paramMap.Add("[" + param.Name + "]", param);
                }
                // Marking each bracket with '#' and splitting on it isolates bracketed tokens:
                // "MA([N1],[N2])" becomes "MA(", "[N1]", ",", "[N2]", ")". Adjacent brackets or a
                // pattern edge yield empty terms, and any literal '#' in the pattern also splits.
                string[] terms = IndicatorFunction.Pattern.Replace("[", "#[").Replace("]", "]#").Split('#');
                foreach (string term in terms)
                {
                    // Terms that name a parameter become editors; every other term, including a
                    // bracketed name with no matching parameter, is shown verbatim as a TextBlock.
                    IndicatorParam param = paramMap.ContainsKey(term) ? paramMap[term] : null;
                    if (param != null)
                    {
                        TextBox tb;
                        switch (param.Type)
                        {
                            // Bool parameters get a ComboBox over the first range's string list;
                            // the parameter rides in Tag so the handler can find it, and
                            // UpdateParam is called without a sender since this branch never uses
                            // one.
                            case IndicatorParam.ParamType.Bool:
                                ComboBox box = new ComboBox();
                                box.Style = comboBoxStyle;
                                box.ItemsSource = param.RangeList[0].StringList;
                                box.Text = param.CurrentStringValue;
                                box.VerticalAlignment = VerticalAlignment.Center;
                                box.Margin = new Thickness(3, 1, 3, 1);
                                box.Tag = param;
                                box.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
                                {
                                    ComboBox sbox = (sender as ComboBox);
                                    UpdateParam(sbox.Tag as IndicatorParam, sbox.SelectedItem as String);
                                };
                                contentWrapper.Children.Add(box);
                                break;
                            default:
                                // Other types get a fixed-size numeric box whose value is
                                // committed only when keyboard focus leaves it, not on each
                                // keystroke.
                                tb = new TextBox();
                                tb.VerticalAlignment = VerticalAlignment.Center;
                                tb.Margin = new Thickness(3, 1, 3, 1);
                                tb.Width = 40;
                                tb.Height = 22;
                                tb.VerticalContentAlignment = VerticalAlignment.Center;
                                tb.Text = param.CurrentValue.ToString();
                                tb.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#cccccc");
                                tb.Tag = param;
                                tb.PreviewTextInput += NumberValidationTextBox;
                                tb.IsKeyboardFocusedChanged += (object sender, DependencyPropertyChangedEventArgs e) =>
                                {
                                    TextBox stb = sender as TextBox;
                                    if ((bool)e.NewValue == false) // 失去焦点时才保存数据
                                    {
                                        // Clearing focusedControl before hiding lets the next
                                        // MouseEnter fall back to the indicator description.
                                        focusedControl = null;
                                        HidePopup();
                                        UpdateParam(stb.Tag as IndicatorParam, tb.Text, stb);
                                    }
                                    else
                                    {
                                        // On gaining focus the box is recorded and the popup moves
                                        // above it with the parameter's description.
                                        focusedControl = stb;
                                        ShowPopup(
                                            stb,
                                            (tb.Tag as IndicatorParam).GetDescription()
                                        );
                                    }
                                };
                                contentWrapper.Children.Add(tb);
                                break;
                        }
                    }
                    else
                    {
                        TextBlock block = new TextBlock();
                        block.VerticalAlignment = VerticalAlignment.Center;
                        block.Text = term;
                        contentWrapper.Children.Add(block);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the new text with the stored value, so only a real difference marks a change
        /// and runs ChangeCommand. The numeric path compares against CurrentValue.ToString(): with
        /// 5 stored, "5" does nothing, while "5.0" differs, parses back to 5 and still counts as a
        /// change.
        /// </summary>
        private void UpdateParam(IndicatorParam ip, string newText, TextBox sender = null)
        {
            bool hasChanged = false;
            switch (ip.Type)
            {
                case IndicatorParam.ParamType.Bool:
                    if (!String.Equals(ip.CurrentStringValue, newText))
                    {
                        ip.CurrentStringValue = newText;
                        hasChanged = true;
                    }
                    break;
                default:
                    if (!String.Equals(ip.CurrentValue.ToString(), newText))
                    {
                        // TryParse writes straight into the parameter's CurrentValue; on failure
                        // it is set to NaN and the box turns red with the invalid-value message as
                        // tooltip.
                        if(!Double.TryParse(newText, out ip.CurrentValue))
                        {
                            ip.CurrentValue = Double.NaN;
                            sender.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Red");
                            AddToolTip(sender, ip.CurrentValueInvalidMessage);
                        } else if (ip.IsCurrentValueValid)
                        {
                            sender.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#cccccc");
                            RemoveToolTip(sender);
                        }
                        else
                        {
                            sender.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Red");
                            AddToolTip(sender, ip.CurrentValueInvalidMessage);
                        }
                        hasChanged = true;
                    }
                    break;
            }
            if (hasChanged && ChangeCommand != null)
            {
                ChangeCommand.Execute(IndicatorFunction);
            }
        }

        /// <summary>
        /// The popup opens above its target and VerticalOffset -7 lifts it 7 px further, clear of
        /// the control's edge.
        /// </summary>
        private void InitPopup()
        {
            popup = new Popup();
            Border border = new Border();
            TextBlock block = new TextBlock();
            border.BorderBrush = Brushes.LightGray;
            border.BorderThickness = new Thickness(1);
            block.Name = "popupText";
            block.Padding = new Thickness(10);
            block.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#F4F4F4");
            block.Foreground = Brushes.DarkSlateGray;
            border.Child = block;
            popup.Placement = PlacementMode.Top;
            popup.VerticalOffset = -7;
            popup.Child = border;
        }

        /// <summary>
        /// A null tip keeps the previous text, which MouseEnter relies on when reopening over a
        /// focused box.
        /// </summary>
        private void ShowPopup(Control control, string tip)
        {
            if (tip != null)
            {
                ((TextBlock)((Border)popup.Child).Child).Text = tip;
            }
            popup.PlacementTarget = control;
            popup.IsOpen = true;
        }

        private void HidePopup()
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// Reuses an existing ToolTip and only swaps its content; the cast holds because AddToolTip
        /// is the only place here that assigns ToolTip.
        /// </summary>
        private void AddToolTip(Control control, string tip)
        {
            if (control.ToolTip == null)
            {
                ToolTip ti = new ToolTip();
                ti.MaxWidth = 400;
                ti.Content = tip;
                ti.BorderBrush = Brushes.Gray;
                ti.Foreground = Brushes.RoyalBlue;
                control.ToolTip = ti;
            }
            else
            {
                ToolTip ti = (ToolTip)control.ToolTip;
                ti.Content = tip;
            }
            ((ToolTip)control.ToolTip).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses rather than removes the ToolTip, so a later AddToolTip reuses the same
        /// instance.
        /// </summary>
        private void RemoveToolTip(Control control)
        {
            if (control.ToolTip != null)
            {
                ((ToolTip)control.ToolTip).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds one menu item that copies the function's rule JSON, passed through
        /// StrategyData.EncodeCodeText, to the clipboard. Failures, such as the clipboard being
        /// held by another process, are written to the console and never reach the caller.
        /// </summary>
        private void InitContextMenu()
        {
            if (mainBorder != null)
            {
                contextMenu = new ContextMenu();

                MenuItem copyRuleItem = new MenuItem();
                copyRuleItem.Header = "复制";
                copyRuleItem.Command = new RelayCommand(() =>
                {
                    try
                    {
                        Clipboard.SetText(StrategyData.EncodeCodeText(IndicatorFunction.GetRuleJSON().ToString()));
                    }
                    catch (Exception ex1)
                    {
                        System.Console.WriteLine(ex1);
                    }
                });

                contextMenu.Items.Add(copyRuleItem);
                mainBorder.ContextMenu = contextMenu;
            }
        }

    }
}
