/*
 * Backs a modal dialog that asks for a new name when an indicator is saved under another name. The
 * name is edited on the object returned by Clone, and confirming checks it through
 * NameInvalidMessage before handing the name to the caller's callback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MvvmDialogs;
using quant.Models;
using quant.Utils;

namespace quant.ViewModels.Indicator
{
    class IndicatorSaveAsDialogModel : ViewModelBase, IModalDialogViewModel
    {
        private IndicatorData indicator;
        private Action<string> confirmCallback;
        public bool? DialogResult => true;
        
        public string IndicatorName
        {
            get
            {
                return indicator.Name;
            }
            set
            {
                indicator.Name = value;
                NotifyPropertyChanged("IndicatorName");
            }
        }

        public IndicatorSaveAsDialogModel(IndicatorData indicator, Action<string> confirmCallback)
        {
            // The argument must not be null, since Clone is called on it directly.
            this.indicator = (IndicatorData)indicator.Clone();
            this.confirmCallback = confirmCallback;
        }

        public ICommand ConfirmCmd
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    string message = indicator.NameInvalidMessage;
                    // A non-empty message rejects the name: it is shown in a box, the callback is
                    // not called and the dialog stays open.
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessageBox.Show(message, "命名不符合要求", MessageBoxButton.OK);
                        return;
                    }
                    if (confirmCallback != null)
                    {
                        // The callback receives only the name; with a null callback the window is
                        // simply closed.
                        confirmCallback(indicator.Name);
                    }
                    window.Close();
                });
            }
        }

        public ICommand CancelCmd
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    window.Close();
                });
            }
        }
    }
}
