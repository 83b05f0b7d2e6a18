/*
 * Backs a modal dialog that edits a single description string. The view binds Description, and
 * each of the two commands takes the hosting Window as its parameter. Cancel only closes the
 * window. Confirm closes it and then hands the current description to the callback given at
 * construction, so an edit reaches the caller only through that callback.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MvvmDialogs;

using quant.Models;
using quant.Utils;

namespace quant.ViewModels.AI
{
    class AIDescriptionEditDialogModel : ViewModelBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        private Action<string> successCallback = null;

        private string description;

        /// <summary>
        /// Dialog result to be returned when the dialog box is closed.
        /// </summary>
        public bool? DialogResult
        {
            // Reports true whichever command closed the dialog; only the confirm path invokes
            // successCallback.
            get { return true; }
        }

        /// <summary>
        /// Text dialog title
        /// </summary>
        public string Title
        {
            get
            {
                return "编辑项目描述";
            }
        }

        public string CancelTitle
        {
            get
            {
                return "取消";
            }
        }

        public string ConfirmTitle
        {
            get
            {
                return "保存";
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public AIDescriptionEditDialogModel(string description, Action<string> successCallback) : base()
        {
            this.description = description;
            this.successCallback = successCallback;
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return new RelayCommand<Window>((window) => window.Close()); }
        }

        public System.Windows.Input.ICommand ConfirmCommand
        {
            get { return new RelayCommand<Window>((window) => {
                window.Close();

                if (this.successCallback != null) {
                    // Passes the latest text bound through Description. With a null callback,
                    // confirm just closes the window.
                    this.successCallback(this.description);
                }
            }); }
        }
    }
}
