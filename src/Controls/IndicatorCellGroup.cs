/*
 * A WPF control that shows a titled group of indicator cells, one per IndicatorFunction, and keeps
 * a list of per-cell view models in step with the bound function collection. The change handlers
 * for IsActive, IsRuleEnabled and IndicatorFunctions redraw the border, header and cells, but they
 * can only draw after OnApplyTemplate has found the named template parts and built the popup,
 * which it does before its first refresh. Cells call back into the group to select, close or
 * change themselves; the group updates the collection and passes the index and function to
 * CellCloseCommand or CellChangeCommand. Width changes resize the cells, and hovering shows a tip
 * popup while the rule is disabled.
 */
using quant.Models;
using quant.Utils;
using quant.ViewModels;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace quant.Controls
{
    /// <summary>
    /// Cell view models must stay index-aligned with IndicatorFunctions: the collection handler
    /// applies each add, move, remove or replace at the same index, and RefreshCellsClose removes a
    /// function by its cell's index.
    /// </summary>
    internal class IndicatorCellGroup : Control
    {
        /// <summary>
        /// Typed as Object with a "" default, so a binding can supply any value; the change handler
        /// and the getter turn it into a bool.
        /// </summary>
        public static readonly DependencyProperty IsRuleEnabledProperty = DependencyProperty.Register("IsRuleEnabled", typeof(Object), typeof(IndicatorCellGroup), new PropertyMetadata("", OnIsRuleEnabledPropertyChanged));

        /// <summary>
        /// The default is ""; the change handler and the getter read any non-bool or null value
        /// as inactive.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(Object), typeof(IndicatorCellGroup), new PropertyMetadata("", OnIsActivePropertyChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(IndicatorCellGroup));

        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(String), typeof(IndicatorCellGroup));

        /// <summary>
        /// Assigning this property moves the CollectionChanged subscription to the new collection
        /// and rebuilds every cell; only an ObservableCollection&lt;IndicatorFunction&gt; gives
        /// live updates, and other collections are read once per assignment.
        /// </summary>
        public static readonly DependencyProperty IndicatorFunctionsProperty = DependencyProperty.Register("IndicatorFunctions", typeof(Object), typeof(IndicatorCellGroup), new PropertyMetadata("", OnIndicatorFunctionsPropertyChanged));

        /// <summary>
        /// Executed with a null parameter on every mouse press inside the control.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(Object), typeof(IndicatorCellGroup));

        public static readonly DependencyProperty EnableChangeCommandProperty = DependencyProperty.Register("EnableChangeCommand", typeof(Object), typeof(IndicatorCellGroup));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register("CloseCommand", typeof(Object), typeof(IndicatorCellGroup));

        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(Object), typeof(IndicatorCellGroup));

        /// <summary>
        /// Executed after a cell closes, with a two-item list: the index the function held and the
        /// function itself.
        /// </summary>
        public static readonly DependencyProperty CellCloseCommandProperty = DependencyProperty.Register("CellCloseCommand", typeof(Object), typeof(IndicatorCellGroup));

        /// <summary>
        /// Executed when a cell asks to change, with a list holding the cell's current index and
        /// its function.
        /// </summary>
        public static readonly DependencyProperty CellChangeCommandProperty = DependencyProperty.Register("CellChangeCommand", typeof(Object), typeof(IndicatorCellGroup));

        /// <summary>
        /// Built by InitPopup when the template is applied; holds a Border whose child TextBlock
        /// ShowPopup writes into.
        /// </summary>
        private Popup popup;

        private Border mainBorder;

        private Button ruleEnableButton;

        private Grid headerGrid;

        private TextBlock hintTextBlock;

        private ItemsControl indicatorItemsControl;

        /// <summary>
        /// Bound as the ItemsControl's source; null until RefreshFunctionsState first runs with
        /// both the template part and a function collection present.
        /// </summary>
        private ObservableCollection<IndicatorCellViewModel> indicatorCellViewModelArray;

        static IndicatorCellGroup()
        {
            // Points the control at its theme style, whose template must supply the named parts
            // that OnApplyTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IndicatorCellGroup), new FrameworkPropertyMetadata(typeof(IndicatorCellGroup)));
        }

        private static void OnIsRuleEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IndicatorCellGroup indicatorCellGroup = (IndicatorCellGroup)d;
            // A non-bool or null value is read as enabled, as the getter reads it.
            indicatorCellGroup.UpdateIsRuleEnabledProperty(e.NewValue as bool? ?? true);
        }

        private static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IndicatorCellGroup indicatorCellGroup = (IndicatorCellGroup)d;
            // A non-bool or null value is read as inactive.
            indicatorCellGroup.UpdateIsActiveProperty(e.NewValue as bool? ?? false);
        }

        private static void OnIndicatorFunctionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IndicatorCellGroup indicatorCellGroup = (IndicatorCellGroup)d;

            // Unhooking the old collection stops its later edits from changing this group's cells.
            if (e.OldValue is ObservableCollection<IndicatorFunction> oldCollection)
            {
                oldCollection.CollectionChanged -= indicatorCellGroup.IndicatorFunctions_CollectionChanged;
            }

            if (e.NewValue is ObservableCollection<IndicatorFunction> newCollection)
            {
                newCollection.CollectionChanged += indicatorCellGroup.IndicatorFunctions_CollectionChanged;
            }

            // A value that is not an ICollection<IndicatorFunction>, such as the "" default,
            // arrives as null here, and that clears the cells.
            indicatorCellGroup.UpdateIndicatorFunctionsProperty(e.NewValue as ICollection<IndicatorFunction>);
        }

        public bool IsRuleEnabled
        {
            get
            {
                Object value = GetValue(IsRuleEnabledProperty);
                // Anything other than a boxed false, including the "" default, reads as true.
                return !(value is Boolean) || (Boolean)value;
            }
            set { SetValue(IsRuleEnabledProperty, value); }
        }

        public bool IsActive
        {
            get
            {
                Object value = GetValue(IsActiveProperty);
                return value is Boolean && (Boolean)value;
            }
            set { SetValue(IsActiveProperty, value); }
        }

        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        public string HintText
        {
            get { return GetValue(HintTextProperty) as string; }
            set { SetValue(HintTextProperty, value); }
        }

        public ICollection<IndicatorFunction> IndicatorFunctions
        {
            get { return GetValue(IndicatorFunctionsProperty) as ICollection<IndicatorFunction>; }
            set { SetValue(IndicatorFunctionsProperty, value); }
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

        public ICommand EnableChangeCommand
        {
            get { return GetValue(EnableChangeCommandProperty) as ICommand; }
            set { SetValue(EnableChangeCommandProperty, value); }
        }

        public ICommand ChangeCommand
        {
            get { return GetValue(ChangeCommandProperty) as ICommand; }
            set { SetValue(ChangeCommandProperty, value); }
        }

        public ICommand CellCloseCommand
        {
            get { return GetValue(CellCloseCommandProperty) as ICommand; }
            set { SetValue(CellCloseCommandProperty, value); }
        }

        public ICommand CellChangeCommand
        {
            get { return GetValue(CellChangeCommandProperty) as ICommand; }
            set { SetValue(CellChangeCommandProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up by name with as, so a missing part leaves its field null; the
            // refresh methods check mainBorder, headerGrid and indicatorItemsControl before they
            // use them.
            mainBorder = GetTemplateChild("ContainerBorder") as Border;
            ruleEnableButton = GetTemplateChild("RuleEnableButton") as Button;
            headerGrid = GetTemplateChild("Header") as Grid;
            hintTextBlock = GetTemplateChild("HintTextBlock") as TextBlock;
            indicatorItemsControl = GetTemplateChild("IndicatorItems") as ItemsControl;

            // The popup must exist before RefreshRuleEnabledState runs below, because that method
            // shows or hides it.
            InitPopup();

            this.MouseEnter += IndicatorCellGroup_MouseEnter;
            this.MouseLeave += IndicatorCellGroup_MouseLeave;
            this.PreviewMouseDown += IndicatorCellGroup_PreviewMouseDown;
            this.SizeChanged += IndicatorCellGroup_SizeChanged;

            // Values set before the template existed reached handlers with nothing to draw on, so
            // all three states are applied again here; the functions refresh must come before the
            // hint check because it creates the cell list.
            RefreshActiveState();
            RefreshRuleEnabledState();
            RefreshFunctionsState();

            // The hint shows when there are no cells, either because no collection is bound or
            // because it is empty.
            if (indicatorCellViewModelArray == null || indicatorCellViewModelArray.Count == 0)
            {
                hintTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                hintTextBlock.Visibility = Visibility.Hidden;
            }

            (DataContext as IViewModel)?.OnViewReady(this);
        }

        /// <summary>
        /// The bool argument is not used; the refresh reads IsActive again itself, as the
        /// rule-enabled update below does with IsRuleEnabled.
        /// </summary>
        private void UpdateIsActiveProperty(bool value)
        {
            RefreshActiveState();
        }

        private void UpdateIsRuleEnabledProperty(bool value)
        {
            RefreshRuleEnabledState();
        }

        /// <summary>
        /// RefreshFunctionsState builds a new cell list only when the template part and a
        /// collection both exist; when the collection became null it leaves the old list, so that
        /// list is cleared here and the bound ItemsControl empties with it.
        /// </summary>
        private void UpdateIndicatorFunctionsProperty(ICollection<IndicatorFunction> funcs)
        {
            RefreshFunctionsState();
            if (funcs == null)
            {
                indicatorCellViewModelArray?.Clear();
            }
            // Before the template is applied the hint element does not exist yet; OnApplyTemplate
            // sets its visibility then.
            if (hintTextBlock != null)
            {
                hintTextBlock.Visibility = indicatorCellViewModelArray == null || indicatorCellViewModelArray.Count == 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void IndicatorFunctions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Before the template is applied there are no cells; OnApplyTemplate builds them.
            if (indicatorCellViewModelArray == null)
            {
                return;
            }

            // Same width rule as the rebuild: with ActualWidth 450 each new cell is (450 - 150) /
            // 2 = 150 wide.
            double width = (ActualWidth - 150) / 2;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each case repeats the change at the same index; for example, a function
                    // inserted at 2 gets a new cell at 2 that starts inactive and takes its
                    // enabled state from IsRuleEnabled.
                    indicatorCellViewModelArray.Insert(
                        e.NewStartingIndex,
                        new IndicatorCellViewModel(
                            false,
                            width,
                            (IndicatorFunction)e.NewItems[0],
                            RefreshCellsSelection,
                            RefreshCellsClose,
                            RefreshCellsChange) { IsEnabled = IsRuleEnabled });
                    break;

                case NotifyCollectionChangedAction.Move:
                    indicatorCellViewModelArray.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // RefreshCellsClose also relies on this case: removing from an
                    // ObservableCollection there lands here, and that is how the matching cell is
                    // dropped.
                    indicatorCellViewModelArray.RemoveAt(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // The new cell starts inactive, so replacing the function of an active cell
                    // clears its selection.
                    indicatorCellViewModelArray[e.NewStartingIndex] =
                        new IndicatorCellViewModel(
                            false,
                            width,
                            (IndicatorFunction)e.NewItems[0],
                            RefreshCellsSelection,
                            RefreshCellsClose,
                            RefreshCellsChange) { IsEnabled = IsRuleEnabled };
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset, such as Clear on an ObservableCollection, drops every cell rather
                    // than rebuilding from the collection.
                    indicatorCellViewModelArray.Clear();
                    break;

                default:
                    break;
            }

            if (indicatorCellViewModelArray.Count == 0)
            {
                hintTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                hintTextBlock.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Restores the idle border and header colours unless the group is active, because the
        /// active colours belong to RefreshActiveState, and closes any tip popup.
        /// </summary>
        private void IndicatorCellGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#cccccc");
                headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#d7d7d7");
            }

            HidePopup();
        }

        /// <summary>
        /// Hover colours apply only while the group is inactive; when the rule is disabled the
        /// popup opens above the border with the default tip.
        /// </summary>
        private void IndicatorCellGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#b3daec");
                headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#e0ecf1");
            }

            if (!IsRuleEnabled)
            {
                ShowPopup(mainBorder);
            }
        }

        private void IndicatorCellGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel down from the root, so a press on any child, including a cell,
            // also executes ClickCommand.
            ClickCommand?.Execute(null);
        }

        private void IndicatorCellGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A change in height only leaves the cell widths unchanged.
            if (e.WidthChanged)
            {
                RefreshCellsWidth();
            }
        }

        /// <summary>
        /// Disabled dims the border to 0.314 opacity, sets the idle colours, deactivates and
        /// disables every cell and opens the tip popup; enabled restores full opacity, re-enables
        /// the cells and closes the popup.
        /// </summary>
        private void RefreshRuleEnabledState()
        {
            if (mainBorder != null)
            {
                if (IsRuleEnabled)
                {
                    mainBorder.Opacity = 1.0f;
                    // The cells may not exist yet if the rule changes before any collection is
                    // bound.
                    if (indicatorCellViewModelArray != null)
                    {
                        foreach (var vm in indicatorCellViewModelArray)
                        {
                            if (!vm.IsEnabled)
                            {
                                vm.IsEnabled = true;
                            }
                        }
                    }
                    HidePopup();
                }
                else
                {
                    mainBorder.Opacity = 0.314;
                    mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#cccccc");
                    headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#d7d7d7");
                    if (indicatorCellViewModelArray != null)
                    {
                        foreach (var vm in indicatorCellViewModelArray)
                        {
                            if (vm.IsActive)
                            {
                                vm.IsActive = false;
                            }
                            vm.IsEnabled = false;
                        }
                    }
                    ShowPopup(mainBorder);
                }
            }
        }

        /// <summary>
        /// Active uses the highlight colours; going inactive returns to the idle colours and clears
        /// every cell's active flag, so deactivating the group also drops its selected cell.
        /// </summary>
        private void RefreshActiveState()
        {
            if (mainBorder != null && headerGrid != null)
            {
                if (IsActive)
                {
                    mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#87c2dc");
                    headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#b3daec");
                }
                else
                {
                    mainBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#cccccc");
                    headerGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#d7d7d7");
                    if (indicatorCellViewModelArray != null)
                    {
                        foreach (var vm in indicatorCellViewModelArray)
                        {
                            if (vm.IsActive)
                            {
                                vm.IsActive = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing until both the ItemsControl part and a collection exist, so calls made
        /// before OnApplyTemplate have no effect and OnApplyTemplate repeats the call.
        /// </summary>
        private void RefreshFunctionsState()
        {
            if (indicatorItemsControl != null && IndicatorFunctions != null)
            {
                double width = (ActualWidth - 150) / 2;
                // Before layout ActualWidth is 0, which gives (0 - 150) / 2 = -75, and that
                // becomes NaN instead of a negative width.
                width = width < 0 ? double.NaN : width;
                // A new collection replaces the old one, so cells lose their active state on
                // rebuild; each new cell takes its enabled state from IsRuleEnabled.
                indicatorCellViewModelArray = new ObservableCollection<IndicatorCellViewModel>();
                foreach (var item in IndicatorFunctions)
                {
                    indicatorCellViewModelArray.Add(new IndicatorCellViewModel(false, width, item, RefreshCellsSelection, RefreshCellsClose, RefreshCellsChange) { IsEnabled = IsRuleEnabled });
                }
                // A new collection object is assigned each time, so the ItemsControl regenerates
                // all the cells.
                indicatorItemsControl.ItemsSource = indicatorCellViewModelArray;
            }
        }

        /// <summary>
        /// Unlike the rebuild, a negative width leaves the current widths in place: ActualWidth 100
        /// gives -25 and the method returns, while 450 sets every cell to 150.
        /// </summary>
        private void RefreshCellsWidth()
        {
            if (indicatorCellViewModelArray != null)
            {
                double width = (ActualWidth - 150) / 2;
                if (width < 0)
                {
                    return;
                }
                foreach (var vm in indicatorCellViewModelArray)
                {
                    vm.Width = width;
                }
            }
        }

        /// <summary>
        /// Single selection, reached through a cell's SelectCmd: the clicked cell becomes active
        /// and every other active cell is cleared.
        /// </summary>
        private void RefreshCellsSelection(IndicatorCellViewModel icvm)
        {
            if (indicatorCellViewModelArray != null)
            {
                icvm.IsActive = true;
                foreach (var vic in indicatorCellViewModelArray)
                {
                    if (vic != icvm && vic.IsActive)
                    {
                        vic.IsActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// The index is taken before removal, so CellCloseCommand receives the position the
        /// function held.
        /// </summary>
        private void RefreshCellsClose(IndicatorCellViewModel icvm)
        {
            var index = indicatorCellViewModelArray.IndexOf(icvm);
            // An ObservableCollection raises CollectionChanged, and
            // IndicatorFunctions_CollectionChanged then removes the matching cell; other
            // collections give no notice, so both lists are trimmed here at the same index.
            if (IndicatorFunctions is ObservableCollection<IndicatorFunction>)
            {
                (IndicatorFunctions as ObservableCollection<IndicatorFunction>).RemoveAt(index);
            }
            else
            {
                IndicatorFunctions.Remove(IndicatorFunctions.ElementAt(index));
                indicatorCellViewModelArray.RemoveAt(index);
            }

            CellCloseCommand?.Execute(new List<object>() { index, icvm.Func });
        }

        private void RefreshCellsChange(IndicatorCellViewModel icvm)
        {
            // The index is the cell's current position, which matches its function's position as
            // long as the two lists stay aligned.
            CellChangeCommand?.Execute(new List<object>() { indicatorCellViewModelArray.IndexOf(icvm), icvm.Func });
        }

        /// <summary>
        /// Builds the tip popup each time the template is applied: a grey-bordered, padded
        /// TextBlock placed above its target and moved 7 units further up by the negative offset.
        /// </summary>
        private void InitPopup()
        {
            popup = new Popup();
            Border border = new Border();
            TextBlock label = new TextBlock();

            border.BorderBrush = Brushes.LightGray;
            border.BorderThickness = new Thickness(1);

            label.Name = "popupText";
            label.Padding = new Thickness(10);
            label.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#F4F4F4");
            label.Foreground = Brushes.DarkSlateGray;

            border.Child = label;
            popup.Placement = PlacementMode.Top;
            popup.VerticalOffset = -7;
            popup.Child = border;
        }

        /// <summary>
        /// Relies on the Border-then-TextBlock structure that InitPopup builds; a null tip shows
        /// the built-in default text.
        /// </summary>
        private void ShowPopup(UIElement element, String tip = null)
        {
            ((TextBlock)((Border)popup.Child).Child).Text = tip ?? "该规则已禁用";
            popup.PlacementTarget = element;
            popup.IsOpen = true;
        }

        private void HidePopup()
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// One cell's view model: it holds the cell's function and its active, enabled and width
        /// state with change notification, and its commands hand the cell back to the group's
        /// callbacks.
        /// </summary>
        private class IndicatorCellViewModel : ViewModelBase, IViewModel
        {
            private Control view;

            private IndicatorFunction func;

            private bool isActive;

            private bool isEnabled;

            private double width;

            private Action<IndicatorCellViewModel> clickAction;

            private Action<IndicatorCellViewModel> closeAction;

            private Action<IndicatorCellViewModel> changeAction;

            public IndicatorFunction Func { get => func; set { func = value; NotifyPropertyChanged("Func"); } }

            public bool IsEnabled { get => isEnabled; set { isEnabled = value; NotifyPropertyChanged("IsEnabled"); } }

            public bool IsActive { get => isActive; set { isActive = value; NotifyPropertyChanged("IsActive"); } }

            public double Width { get => width; set { width = value; NotifyPropertyChanged("Width"); } }

            public Control View => view;

            public IndicatorCellViewModel(bool isActive, double width, IndicatorFunction func, Action<IndicatorCellViewModel> clickAction, Action<IndicatorCellViewModel> closeAction, Action<IndicatorCellViewModel> changeAction)
            {
                // Cells start enabled here; the group's object initializers override this with
                // IsRuleEnabled.
                isEnabled = true;
                this.isActive = isActive;
                this.width = width;
                this.func = func;
                this.clickAction = clickAction;
                this.closeAction = closeAction;
                this.changeAction = changeAction;
            }

            /// <summary>
            /// A new RelayCommand is created on every read; each one only passes this cell to the
            /// matching group callback.
            /// </summary>
            public System.Windows.Input.ICommand SelectCmd
            {
                get
                {
                    return new RelayCommand(() =>
                    {
                        clickAction?.Invoke(this);
                    });
                }
            }

            public System.Windows.Input.ICommand CloseCmd
            {
                get
                {
                    return new RelayCommand(() =>
                    {
                        closeAction?.Invoke(this);
                    });
                }
            }

            public System.Windows.Input.ICommand ChangeCmd
            {
                get
                {
                    // The command's IndicatorFunction argument is ignored; the group's callback
                    // reads the cell's own Func instead.
                    return new RelayCommand<IndicatorFunction>((func) =>
                    {
                        changeAction?.Invoke(this);
                    });
                }
            }

            /// <summary>
            /// Stores the control handed over by the view; the View property returns it.
            /// </summary>
            public void OnViewReady(Control view)
            {
                this.view = view;
            }
        }
    }
}
