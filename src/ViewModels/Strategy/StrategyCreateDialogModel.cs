/*
 * View model for the new-strategy dialog. It offers three single-choice groups of items: method,
 * type and limit. The select commands keep at most one item selected per group and never select a
 * disabled item. Create shows a loading prompt, closes the dialog and, after a delay, opens the
 * strategy creation window on the UI dispatcher. The window receives codes derived from the
 * selections, and a flag makes sure one dialog model opens it at most once.
 */
using MvvmDialogs;
using quant.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using StrategyCreateDialogItem = quant.ViewModels.Indicator.IndicatorCreateDialogItem;

namespace quant.ViewModels.Strategy
{
    class StrategyCreateDialogModel : ViewModelBase, MvvmDialogs.IModalDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The dialog always reports false as its result.
        /// </summary>
        public bool? DialogResult => false;
        /// <summary>
        /// This is set in OpenCreateWindow and never reset, so repeated create commands on the same
        /// model open only one window.
        /// </summary>
        private bool isCreateWindowOpend = false;
        private string title;
        private string cancelTitle;
        private string confirmTitle;
        public string Title { get => title; set { title = value; NotifyPropertyChanged("Title"); } }


        private List<StrategyCreateDialogItem> methods = new List<StrategyCreateDialogItem>();
        private List<StrategyCreateDialogItem> types = new List<StrategyCreateDialogItem>();
        private List<StrategyCreateDialogItem> limits = new List<StrategyCreateDialogItem>();
        public List<StrategyCreateDialogItem> Methods { get => methods; set { methods = value; NotifyPropertyChanged("Methods"); } }
        public List<StrategyCreateDialogItem> Types { get => types; set { types = value; NotifyPropertyChanged("Types"); } }
        public List<StrategyCreateDialogItem> Limits { get => limits; set { limits = value; NotifyPropertyChanged("Limits"); } }
        public string CancelTitle { get => cancelTitle; set { cancelTitle = value; NotifyPropertyChanged("CancelTitle"); } }
        public string ConfirmTitle { get => confirmTitle; set { confirmTitle = value; NotifyPropertyChanged("ConfirmTitle"); } }

        public StrategyCreateDialogModel()
        {
            title = "新建策略";
            cancelTitle = "取消";
            confirmTitle = "创建";

            // The method group holds a single "graphic" entry.
            methods.Add(new StrategyCreateDialogItem("graphic", "图形化", "", "", true, true));
            types.Add(new StrategyCreateDialogItem("signal", "信号策略", "", "", true, true));
            types.Add(new StrategyCreateDialogItem("round", "定期调仓策略", "", "", false, true));
            limits.Add(new StrategyCreateDialogItem("normal", "普通策略", "", "", true, true));
            // The final argument is true only when the current user's VipLevel is at least 3.
            limits.Add(new StrategyCreateDialogItem("limited", "受控策略", "（私募VIP特权）", "可使用未发布的指标公式，代价是该策略也不能发布", false, (Models.User.GetInstance().VipLevel >= 3)));


        }

        public ICommand CloseWindowCmd =>
             new RelayCommand<Window>
             (
                 (o) => //Lambda
                 {
                     o.Close();
                 }
             );


        public ICommand CreateNewIndicator =>
             new RelayCommand<Window>
             (
                 (window) => //Lambda
                 {
                     // This uses the shared MainViewModel.PromptVM, so the loading prompt outlives
                     // this dialog's window. OpenCreateWindow later shows a success message on the
                     // same prompt.
                     MainViewModel.PromptVM.ShowLoading("正在创建，请稍后", Int32.MaxValue);
                     window.Close();
                     // After a delay of 300, window creation is marshalled onto the application
                     // dispatcher, because WPF windows must be created on the UI thread.
                     TimerHelper.SetTimeout(() =>
                     {
                         Application.Current.Dispatcher.Invoke(new Action(() =>
                         {
                             OpenCreateWindow();
                         }));
                     }, 300);
                 }
             );


        /// <summary>
        /// The matching key is selected only if it is enabled, and every other item is cleared. So
        /// picking a disabled key leaves the group with nothing selected, and OpenCreateWindow then
        /// uses its defaults.
        /// </summary>
        public ICommand SelectMethodByKey =>
            new RelayCommand<String>
            (
                (key) => //Lambda
                {
                    foreach (var item in methods)
                    {
                        if (item.Key.Equals(key))
                        {
                            if (!item.IsSelected && item.IsEnabled) item.IsSelected = true;
                        }
                        else
                        {
                            if (item.IsSelected) item.IsSelected = false;
                        }
                    }
                }
            );

        /// <summary>
        /// Same selection rule as SelectMethodByKey, applied to the type group.
        /// </summary>
        public ICommand SelectTypeByKey =>
             new RelayCommand<String>
             (
                 (key) => //Lambda
                 {
                     foreach (var item in types)
                     {
                         if (item.Key.Equals(key))
                         {
                             if (!item.IsSelected && item.IsEnabled) item.IsSelected = true;
                         }
                         else
                         {
                             if (item.IsSelected) item.IsSelected = false;
                         }
                     }
                 }
             );

        /// <summary>
        /// Same selection rule again, applied to the limit group. Picking the disabled "limited"
        /// item clears "normal", which leaves limit false.
        /// </summary>
        public ICommand SelectLimitsByKey =>
             new RelayCommand<String>
             (
                 (key) => //Lambda
                 {
                     foreach (var item in limits)
                     {
                         if (item.Key.Equals(key))
                         {
                             if (!item.IsSelected && item.IsEnabled) item.IsSelected = true;
                         }
                         else
                         {
                             if (item.IsSelected) item.IsSelected = false;
                         }
                     }
                 }
             );

        private void OpenCreateWindow()
        {
            if (isCreateWindowOpend) return;
            isCreateWindowOpend = true;

            // These defaults hold when a group has no selection. Otherwise "graphic" maps to 1,
            // "formula" to 2 and "code" to 3.
            int method = 0;
            string type = "signal";
            bool limit = false;
            foreach (var item in methods)
            {
                if (item.IsSelected)
                {
                    if (item.Key.Equals("graphic")) method = 1;
                    else if (item.Key.Equals("formula")) method = 2;
                    else if (item.Key.Equals("code")) method = 3;
                }
            }
            foreach (var item in types)
            {
                if (item.IsSelected)
                {
                    // The type key is passed through unchanged, for example "round". If several
                    // items were selected, the last one wins.
                    type = item.Key;
                }
            }
            foreach (var item in limits)
            {
                if (item.IsSelected)
                {
                    if (item.Key.Equals("normal")) limit = false;
                    else if (item.Key.Equals("limited")) limit = true;
                }
            }
            var window = new Views.Strategy.StrategyCreateWindow();
            var model = new StrategyCreateWindowModel(method, type, limit);
            window.DataContext = model;
            // Show opens the window without blocking, so the success message appears right away.
            window.Show();
            MainViewModel.PromptVM.ShowSuccess("创建成功", 1000);
        }
    }
}
