/*
 * Disposes the DataContext when it is replaced by another value and when the view unloads, so a
 * disposable view model is released once this view stops showing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyDetailView : UserControl
    {
        public StrategyDetailView()
        {
            InitializeComponent();
            this.DataContextChanged += StrategyDetailView_DataContextChanged;
            this.Unloaded += StrategyDetailView_Unloaded;
        }

        private void StrategyDetailView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only a DataContext that implements IDisposable is disposed; null or other objects
            // are left alone.
            IDisposable oldDisposable = this.DataContext as IDisposable;
            if (oldDisposable != null)
            {
                oldDisposable.Dispose();
            }
        }

        private void StrategyDetailView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.OldValue is the DataContext being replaced; the new value is untouched.
            IDisposable oldDisposable = e.OldValue as IDisposable;
            if(oldDisposable != null)
            {
                oldDisposable.Dispose();
            }
        }
    }
}
