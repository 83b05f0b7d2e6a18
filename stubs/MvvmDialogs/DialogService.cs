// Stand-in for the MvvmDialogs package: shows dialog windows, message boxes and the framework's file
// dialogs, each owned by the window of the registered view of the owner view model.
using System;
using System.ComponentModel;
using System.Windows;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;

namespace MvvmDialogs
{
    public class DialogService : IDialogService
    {
        public bool? ShowDialog<T>(INotifyPropertyChanged ownerViewModel, IModalDialogViewModel viewModel) where T : Window
        {
            var dialog = (T)Activator.CreateInstance(typeof(T), true);
            dialog.DataContext = viewModel;
            dialog.Owner = DialogServiceViews.FindOwnerWindow(ownerViewModel);
            dialog.ShowDialog();
            return viewModel.DialogResult;
        }

        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(DialogServiceViews.FindOwnerWindow(ownerViewModel), messageBoxText, caption, button, icon, defaultResult);
        }

        public bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings)
        {
            // Only the title, filter, file name and these checks are passed on; MvvmDialogs also
            // passes settings such as the initial directory and default extension.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = settings.Title,
                Filter = settings.Filter,
                FileName = settings.FileName,
                CheckFileExists = settings.CheckFileExists,
                OverwritePrompt = settings.OverwritePrompt
            };
            bool? result = dialog.ShowDialog(DialogServiceViews.FindOwnerWindow(ownerViewModel));
            settings.FileName = dialog.FileName;
            return result;
        }

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = settings.Title,
                Filter = settings.Filter,
                FileName = settings.FileName,
                CheckFileExists = settings.CheckFileExists
            };
            bool? result = dialog.ShowDialog(DialogServiceViews.FindOwnerWindow(ownerViewModel));
            settings.FileName = dialog.FileName;
            return result;
        }
    }
}
