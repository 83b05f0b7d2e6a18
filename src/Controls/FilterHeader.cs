/*
 * Turns DataSet, a sequence of string sequences, into a row of ComboBoxes, one per inner sequence,
 * in equal star-width columns of the template part ItemsGrid. SelectedIndexes supplies each box's
 * starting selection. After that the control keeps its own list of current indexes, and when the
 * user picks a different item it updates that list and executes ChangeCommand with it.
 * RightButtonIcon toggles a fixed 40-pixel second column in the template part ContainerGrid. Both
 * refreshes run again in OnApplyTemplate, so values set before the template parts exist still take
 * effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace quant.Controls
{
    public class FilterHeader : Control
    {
        /// <summary>
        /// Typed as object with an empty-string default; the DataSet getter's as cast turns that
        /// default into null, which RefreshFilters treats as nothing to build.
        /// </summary>
        public static readonly DependencyProperty DataSetProperty = DependencyProperty.Register(
            "DataSet",
            typeof(object),
            typeof(FilterHeader),
            new PropertyMetadata("", OnDataSetPropertyChanged));

        public static readonly DependencyProperty SelectedIndexesProperty = DependencyProperty.Register(
            "SelectedIndexes",
            typeof(object),
            typeof(FilterHeader),
            new PropertyMetadata("", OnSelectedIndexesPropertyChanged));

        public static readonly DependencyProperty RightButtonIconProperty = DependencyProperty.Register(
            "RightButtonIcon",
            typeof(object),
            typeof(FilterHeader),
            new PropertyMetadata("", OnRightButtonIconPropertyChanged));

        /// <summary>
        /// Registered without metadata, so the command is null until one is bound or set.
        /// </summary>
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register(
            "ChangeCommand", typeof(object), typeof(FilterHeader));


        /// <summary>
        /// Template parts, null until OnApplyTemplate runs; both refresh methods return early while
        /// ContainerGrid is null.
        /// </summary>
        private Grid ContainerGrid;
        private Grid ItemsGrid;

        static FilterHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterHeader), new FrameworkPropertyMetadata(typeof(FilterHeader)));
        }

        private static void OnDataSetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FilterHeader;
            // RefreshFilters reads DataSet through the getter rather than this argument, so a
            // value of another type reads as null there.
            control.UpdateDataSetProperty(e.NewValue as IEnumerable<IEnumerable<string>>);
        }

        private static void OnSelectedIndexesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FilterHeader;
            control.UpdateSelectedIndexesProperty(e.NewValue as IEnumerable<int>);
        }

        private static void OnRightButtonIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FilterHeader;
            // The as cast maps non-string values to null, which RefreshRightButton treats like an
            // empty icon.
            control.UpdateRightButtonIconProperty(e.NewValue as string);
        }

        public IEnumerable<IEnumerable<string>> DataSet
        {
            get
            {
                return GetValue(DataSetProperty) as IEnumerable<IEnumerable<string>>;
            }
            set
            {
                SetValue(DataSetProperty, value);
            }
        }

        public IEnumerable<int> SelectedIndexes
        {
            get
            {
                return GetValue(SelectedIndexesProperty) as IEnumerable<int>;
            }
            set
            {
                SetValue(SelectedIndexesProperty, value);
            }
        }

        public string RightButtonIcon
        {
            get
            {
                return GetValue(RightButtonIconProperty) as string;
            }
            set
            {
                SetValue(RightButtonIconProperty, value);
            }
        }

        public ICommand ChangeCommand
        {
            get
            {
                return GetValue(ChangeCommandProperty) as ICommand;
            }
            set
            {
                SetValue(ChangeCommandProperty, value);
            }
        }

        /// <summary>
        /// 应用Style样式是调用改方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ContainerGrid = GetTemplateChild("ContainerGrid") as Grid;
            this.ItemsGrid = GetTemplateChild("ItemsGrid") as Grid;
            // DataSet may have been set before the template existed, and RefreshFilters returned
            // early then, so the filters are built here too.
            this.RefreshFilters();
            this.RefreshRightButton();
        }

        private void UpdateDataSetProperty(IEnumerable<IEnumerable<string>> dataSet)
        {
            this.RefreshFilters();
        }

        private void UpdateSelectedIndexesProperty(IEnumerable<int> selectedIndexes)
        {
        }

        private void UpdateRightButtonIconProperty(string rightButtonIcon)
        {
            this.RefreshRightButton();
        }

        private void RefreshFilters()
        {
            if (this.ContainerGrid == null || DataSet == null)
            {
                return;
            }

            if (this.ItemsGrid.Children != null && this.ItemsGrid.Children.Count > 0)
            {
                this.ItemsGrid.Children.Clear();
            }
            var dataset = DataSet;
            // FindResource throws if no resource with this key can be resolved from this control.
            var cs = this.FindResource("ComboBoxCenterFlatStyle") as Style;

            // The private list is rebuilt in step with the boxes, so entry i corresponds to the
            // box in column i.
            this.selectedIndexes.Clear();
            this.ItemsGrid.ColumnDefinitions.Clear();
            // One 1* column per group splits the width evenly; for example, three groups each get
            // a third.
            foreach (var item in dataset)
            {
                this.ItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });
            }
            // DataSet is enumerated several times (foreach, Count, ElementAt), so it must yield
            // the same items on each pass.
            for (int i = 0; i < dataset.Count(); i++)
            {
                // Without SelectedIndexes every box starts at item 0; with it, entry i is used, so
                // it needs at least one entry per group.
                selectedIndexes.Add(SelectedIndexes == null? 0 : SelectedIndexes.ElementAt(i));
                var temp = new ComboBox();
                temp.SetValue(Grid.ColumnProperty, i);
                temp.Style = cs;
                temp.ItemsSource = dataset.ElementAt(i);
                // The selection is set before the SelectionChanged handler is attached, so this
                // initial choice does not reach OnChange.
                temp.SelectedIndex = selectedIndexes[i];
                temp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                temp.Margin = new Thickness(5, 5, 0, 5);
                temp.FontSize = 11;
                temp.HorizontalContentAlignment = HorizontalAlignment.Center;
                // Tag carries the group index so the shared handler knows which column changed.
                temp.Tag = i;
                temp.SelectionChanged += (sender, e) => {
                    var s = sender as ComboBox;
                    OnChange((int)(s.Tag), s.SelectedIndex);
                };
                this.ItemsGrid.Children.Add(temp);
            }
        }

        private void RefreshSelectedIndexes()
        {
            if (this.ContainerGrid == null || this.ItemsGrid == null || SelectedIndexes == null)
            {
                return;
            }

            this.selectedIndexes.Clear();
            for (int i = 0; i < this.ItemsGrid.Children.Count; i++)
            {
                var item = this.ItemsGrid.Children[i] as ComboBox;
                item.SelectedIndex = SelectedIndexes.ElementAt(i);
                this.selectedIndexes.Add(item.SelectedIndex);
            }
        }

        private void RefreshRightButton()
        {
            if (this.ContainerGrid == null)
            {
                return;
            }

            // Without an icon, the second column is dropped and ItemsGrid gets a 5-pixel right
            // margin in its place.
            if (string.IsNullOrEmpty(this.RightButtonIcon) && this.ContainerGrid.ColumnDefinitions.Count > 1)
            {
                this.ContainerGrid.ColumnDefinitions.RemoveAt(1);
                this.ItemsGrid.Margin = new Thickness(0, 0, 5, 0);
                return;
            }

            // The column-count checks mean repeated calls with the same icon state add or remove
            // at most one column.
            if (!string.IsNullOrEmpty(this.RightButtonIcon) && this.ContainerGrid.ColumnDefinitions.Count < 2)
            {
                this.ContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(40) });
                this.ItemsGrid.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        private void OnChange(int groupIndex, int itemIndex)
        {
            // With no command nothing is recorded, so the stored index keeps its earlier value;
            // reselecting the stored index is ignored.
            if (this.ChangeCommand != null && this.selectedIndexes[groupIndex] != itemIndex)
            {
                this.selectedIndexes[groupIndex] = itemIndex;
                // The same List instance is passed on every call, so a receiver that keeps it sees
                // later changes.
                this.ChangeCommand.Execute(this.selectedIndexes);
            }
        }

        /// <summary>
        /// Current selected index per group, indexed like the columns and filled by RefreshFilters.
        /// </summary>
        List<int> selectedIndexes = new List<int>();
    }
}
