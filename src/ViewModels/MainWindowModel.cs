/*
 * Root view model that decides which page the main window shows, switching between a login page
 * and the main page. It does this in response to notification messages sent with its static Token.
 * The constructor registers the message handler first, then picks the starting page depending on
 * whether a user instance already exists. The dictionary keeps only the page currently shown, so
 * each switch back creates a fresh page view model. The remaining members are menu commands: file
 * dialogs that only log, an about entry, and exit.
 */
using System;
using System.Windows;
using System.Windows.Input;
using quant.Utils;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using quant.Views;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace quant.ViewModels
{
    class MainWindowModel : ViewModelBase
    {
        /// <summary>
        /// A new Guid is made on each run, so senders must use this exact field to reach the
        /// handler registered in the constructor.
        /// </summary>
        public static readonly Guid Token = Guid.NewGuid();
        private readonly IDialogService DialogService;
        public string Title => "量化大师";

        private ViewModelBase currentViewModel;
        public ViewModelBase CurrentPageViewModel
        {
            get => currentViewModel;
            set
            {
                currentViewModel = value;
                // Raising the change is what lets the bound view swap to the new page.
                NotifyPropertyChanged("CurrentPageViewModel");
            }
        }
        /// <summary>
        /// Only the keys "MainViewModel" and "LoginViewModel" are ever used, and each switch
        /// removes the other key. For example, after login then logout then login, the second login
        /// builds a new MainViewModel instead of reusing the first one.
        /// </summary>
        Dictionary<string, ViewModelBase> viewModels = new Dictionary<string, ViewModelBase>();
        public MainWindowModel()
        {
            RegisterDefaultNotificationMessageWithToken(this, Token, message =>
            {
                Console.WriteLine("收到消息: {0}", message.Notification, message.Content);
                // Notifications other than the two handled here are ignored.
                switch (message.Notification)
                {
                    case "login_success":
                        if (viewModels.ContainsKey("MainViewModel"))
                        {
                            CurrentPageViewModel = viewModels["MainViewModel"];
                        }
                        else
                        {
                            CurrentPageViewModel = new MainViewModel();
                            viewModels.Add("MainViewModel", CurrentPageViewModel);
                        }
                        // Dropping the login page here means a later logout constructs a new
                        // LoginViewModel.
                        if (viewModels.ContainsKey("LoginViewModel")) viewModels.Remove("LoginViewModel");
                        break;
                    case "logout_success":
                        if (viewModels.ContainsKey("LoginViewModel"))
                        {
                            CurrentPageViewModel = viewModels["LoginViewModel"];
                        }
                        else
                        {
                            CurrentPageViewModel = new LoginViewModel();
                            viewModels.Add("LoginViewModel", CurrentPageViewModel);
                        }
                        if (viewModels.ContainsKey("MainViewModel")) viewModels.Remove("MainViewModel");
                        break;
                }
            });

            // The handler is already registered at this point, so a login message can still
            // replace the starting page chosen below.
            DialogService = new DialogService();
            //未登录直接跳转登录页面
            //将会在收到"login_success"消息时重新跳转到MainViewModel
            if (Models.User.GetInstance() != null)
            {
                // An existing user instance is taken to mean the session is already signed in, so
                // the main page is shown straight away.
                CurrentPageViewModel = new MainViewModel();
                viewModels.Add("MainViewModel", CurrentPageViewModel);
            }
            else
            {
                CurrentPageViewModel = new LoginViewModel();
                viewModels.Add("LoginViewModel", CurrentPageViewModel);
            }
        }
        /// <summary>
        /// These properties are expression-bodied, so every read creates a new command object.
        /// </summary>
        public RelayCommand<object> SampleCmdWithArgument => new RelayCommand<object>(OnSampleCmdWithArgument);
        /// <summary>
        /// Save As, Save, New and Open get AlwaysFalse as their second RelayCommand argument, while
        /// About and Exit get AlwaysTrue.
        /// </summary>
        public ICommand SaveAsCmd => new RelayCommand(OnSaveAsTest, AlwaysFalse);
        public ICommand SaveCmd => new RelayCommand(OnSaveTest, AlwaysFalse);
        public ICommand NewCmd => new RelayCommand(OnNewTest, AlwaysFalse);
        public ICommand OpenCmd => new RelayCommand(OnOpenTest, AlwaysFalse);
        public ICommand ShowAboutDialogCmd => new RelayCommand(OnShowAboutDialog, AlwaysTrue);
        public ICommand ExitCmd => new RelayCommand(OnExitApp, AlwaysTrue);

        private bool AlwaysTrue()
        {
            return true;
        }

        private bool AlwaysFalse()
        {
            return false;
        }



        private void OnSampleCmdWithArgument(object obj) { }

        private void OnSaveAsTest()
        {
            //File Save Dialog
            var settings = new SaveFileDialogSettings
            {
                Title = "Save As",
                Filter = "Sample (.xml)|*.xml",
                CheckFileExists = false,
                OverwritePrompt = true
            };
            // The result is a nullable bool. Only an explicit true logs the name, which is read
            // back from settings.FileName after the dialog closes.
            var dialogResult = DialogService.ShowSaveFileDialog(this, settings);
            if (dialogResult == true) Log.Info("Saving file: " + settings.FileName);
        }
        private void OnSaveTest()
        {

        }
        private void OnNewTest()
        {
        }
        private void OnOpenTest()
        {
            // CheckFileExists is false, so a name that does not exist can still be confirmed.
            var settings = new OpenFileDialogSettings
            {
                Title = "Open",
                Filter = "Sample (.xml)|*.xml",
                CheckFileExists = false
            };
            var dialogResult = DialogService.ShowOpenFileDialog(this, settings);
            if (dialogResult == true) Log.Info("Opening file: " + settings.FileName);
        }
        private void OnShowAboutDialog()
        {
            //About Info
            Log.Info("Opening About dialog");
        }
        private void OnExitApp()
        {
            // Exit closes the application's main window rather than calling an explicit shutdown.
            Application.Current.MainWindow.Close();
        }


    }
   
}
