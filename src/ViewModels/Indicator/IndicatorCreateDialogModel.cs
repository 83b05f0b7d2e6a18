/*
 * Backs the modal dialog for starting a new indicator: it offers a list of authoring methods and a
 * list of indicator types, lets the user pick one from each, and then opens the create window. The
 * constructor fills each list with two items, the first selected and enabled, the second
 * unselected and disabled. The select commands keep the selection inside a list by key. Creating
 * closes the dialog, waits 300 ms, and then on the UI dispatcher turns the selected keys into the
 * arguments for IndicatorCreateWindowModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MvvmDialogs;
using quant.Utils;
using quant.Views.Indicator;

namespace quant.ViewModels.Indicator
{
    class IndicatorCreateDialogModel : ViewModelBase, IModalDialogViewModel
    {
        /// <summary>
        /// Guards OpenCreateWindow so one dialog model opens at most one create window, even if the
        /// create command fires again.
        /// </summary>
        private bool isCreateWindowOpend = false;
        private string title;
        private string cancelTitle;
        private string confirmTitle;
        private List<IndicatorCreateDialogItem> methods = new List<IndicatorCreateDialogItem>();
        private List<IndicatorCreateDialogItem> types = new List<IndicatorCreateDialogItem>();
        /// <summary>
        /// Returns false on every read.
        /// </summary>
        public bool? DialogResult => false;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }
        public List<IndicatorCreateDialogItem> Methods
        {
            get
            {
                return methods;
            }
            set
            {
                methods = value;
                NotifyPropertyChanged("Methods");
            }
        }
        public List<IndicatorCreateDialogItem> Types
        {
            get
            {
                return types;
            }
            set
            {
                types = value;
                NotifyPropertyChanged("Types");
            }
        }
        public string CancelTitle
        {
            get
            {
                return cancelTitle;
            }
            set
            {
                cancelTitle = value;
                NotifyPropertyChanged("CancelTitle");
            }
        }
        public string ConfirmTitle
        {
            get
            {
                return confirmTitle;
            }
            set
            {
                confirmTitle = value;
                NotifyPropertyChanged("ConfirmTitle");
            }
        }

        public IndicatorCreateDialogModel()
        {
            title = "新建指标公式";
            cancelTitle = "取消";
            confirmTitle = "创建";
            // The keys "formula", "code", "normal" and "limited" must match the cases in
            // OpenCreateWindow, which maps them to window arguments.
            methods.Add(new IndicatorCreateDialogItem("formula", "公式", "（兼容通达信公式）", "", true, true));
            methods.Add(new IndicatorCreateDialogItem("code", "编程", "（python）", "", false, false));
            types.Add(new IndicatorCreateDialogItem("normal", "普通指标", "", "", true, true));
            types.Add(new IndicatorCreateDialogItem("limited", "受控指标", "", "可使用未发布的指标公式，代价是该指标也不能发布", false, false));
        }
        public ICommand CloseWindowCmd
        {
            get
            {
                // The command parameter is the dialog's own Window, passed in from the view, and
                // it is closed directly.
                return new RelayCommand<Window>((o) =>
                    {
                        o.Close();
                    });
            }
        }
        public ICommand CreateNewIndicator
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    // The dialog closes before the create window exists; the delay plus
                    // Dispatcher.Invoke makes OpenCreateWindow run on the UI thread 300 ms later,
                    // where a WPF window may be created.
                    MainViewModel.PromptVM.ShowLoading("正在创建，请稍后");
                    window.Close();
                    TimerHelper.SetTimeout(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            OpenCreateWindow();
                        });
                    }, 300);
                });
            }
        }
        public ICommand SelectMethodByKey
        {
            get
            {
                return new RelayCommand<string>((key) =>
                {
                    // Walks the whole list: the item whose Key equals the argument becomes
                    // selected only if it is enabled and not already selected, and every other
                    // selected item is cleared, so after a call only the matching item can remain
                    // selected. SelectTypeByKey applies the same rule to the types list.
                    foreach( var item in methods)
                    {
                        if (item.Key.Equals(key))
                        {
                            if (!item.IsSelected && item.IsEnabled)
                            {
                                item.IsSelected = true;
                            }
                        }
                        else if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                    }
                });
            }
        }
        public ICommand SelectTypeByKey
        {
            get
            {
                return new RelayCommand<string>((key) =>
                {
                    foreach (var item in types)
                    {
                        if (item.Key.Equals(key))
                        {
                            if (!item.IsSelected && item.IsEnabled)
                            {
                                item.IsSelected = true;
                            }
                        }
                        else if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                    }
                });
            }
        }

        private void OpenCreateWindow()
        {
            if (isCreateWindowOpend)
            {
                return;
            }
            isCreateWindowOpend = true;
            // Stays 0 when no method item is selected or its key is unknown; "formula" gives 1 and
            // "code" gives 2, and if several were selected the last in list order wins. With the
            // constructor defaults, formula and normal, the window gets method 1 and isControlled
            // false.
            int method = 0;
            bool isControlled = false;
            foreach (var item in methods)
            {
                if (item.IsSelected)
                {
                    switch (item.Key)
                    {
                        case "formula":
                            method = 1;
                            break;
                        case "code":
                            method = 2;
                            break;
                    }
                }
            }
            foreach (var item in types)
            {
                if (item.IsSelected)
                {
                    switch (item.Key)
                    {
                        case "normal":
                            isControlled = false;
                            break;
                        case "limited":
                            isControlled = true;
                            break;
                    }
                }
            }
            // The create window is shown non-modally with its view model set as DataContext; the
            // loading prompt started by CreateNewIndicator ends with the success prompt here.
            var createWindow = new IndicatorCreateWindow();
            var viewModel = new IndicatorCreateWindowModel(method, isControlled);
            createWindow.DataContext = viewModel;
            createWindow.Show();
            MainViewModel.PromptVM.ShowSuccess();
        }
    }
}
