/*
 * Backs a modal dialog where the user edits rule code, prefilled with a standardized form of the
 * initial code, and hands the edited text to a caller-supplied callback that returns a Promise.
 * ConfirmCommand hides the window, checks the text, shows a loading prompt and invokes the
 * callback. When the promise succeeds, a success prompt is shown and the window closes. When it
 * fails, or the text is blank, an alert is shown and dismissing it re-shows the window so the user
 * can edit and retry.
 */
using GalaSoft.MvvmLight;
using MvvmDialogs;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    /// <summary>
    /// Dialog API：策略规则民代码导入弹框
    /// </summary>
    class StrategyRuleCodeEditDialogModel : ViewModelBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Constant true whichever button is used.
        /// </summary>
        public bool? DialogResult => true;

        private string title;
        public string Title => title;

        private string cancelTitle;
        public string CancelTitle => cancelTitle;

        private string confirmTitle;
        public string ConfirmTitle => confirmTitle;

        private PromptViewModel pVM;
        private string text;
        public string Text
        {
            get => text;
            set
            {
                text = value;
                this.NotifyPropertyChanged("Text");
            }
        }
        /// <summary>
        /// Receives the edited text and reports success or an error message through the returned
        /// Promise; when null, ConfirmCommand does nothing.
        /// </summary>
        private Func<string, Promise<object, string>> successCallback;
        /// <param name="successCallback">用户确认导入后的回调函数</param>
        public StrategyRuleCodeEditDialogModel(PromptViewModel pVM, string title, string initCode, Func<string, Promise<object, string>> successCallback)
        {
            //code area
            this.pVM = pVM;
            this.title = title;
            this.successCallback = successCallback;
            // Assigns the field rather than Text, so no change notification is raised during
            // construction.
            text = GetStandardizedRule(initCode);

            //common buttons
            cancelTitle = "取消";
            confirmTitle = "应用";
        }

        /// <summary>
        /// Closes the window passed as the command parameter without calling successCallback.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<Window>((o) =>
                {
                    o.Close();
                });
            }
        }

        /// <summary>
        /// Each get creates a new RelayCommand; the bound Window arrives as the parameter.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    if (this.successCallback != null)
                    {
                        // Hidden rather than closed so that every failure path can show the same
                        // window again with the user's text intact.
                        window.Hide(); //先隐藏弹窗，然后提示，用户重新操作
                        // Whitespace-only text is rejected as well as empty or null text, and the
                        // callback is not invoked.
                        if (string.IsNullOrWhiteSpace(this.text))
                        {
                            this.pVM.ShowAlert("规则导入失败", "规则字符串不能为空", new System.Collections.Generic.List<string> { "知道了" }, (index) =>
                            {
                                // Window calls inside these prompt and promise callbacks go
                                // through ExecInMainThread, while Hide above runs directly in the
                                // command.
                                Utils.Utils.ExecInMainThread(() =>
                                {
                                    window.Show();
                                });
                            });
                            return;
                        }
                        // int.MaxValue is passed as the duration, so this prompt stays up until
                        // the later success or alert prompt is shown.
                        this.pVM.ShowLoading("规则导入中", int.MaxValue);
                        // The callback is deferred through SetTimeout with 50 and false instead of
                        // being run inline in the command.
                        TimerHelper.SetTimeout(() =>
                        {
                            this.successCallback.Invoke(this.text)
                            .Then((_) =>
                            {
                                this.pVM.ShowSuccess("", 1000);
                                Utils.Utils.ExecInMainThread(() =>
                                {
                                    window.Close();
                                });
                            }, (error) =>
                            {
                                this.pVM.ShowAlert("导入失败", error, new System.Collections.Generic.List<string> { "知道了" }, (index) =>
                                {
                                    Utils.Utils.ExecInMainThread(() =>
                                    {
                                        window.Show();
                                    });
                                });
                            });
                        }, 50, false);
                    }
                });
            }
        }

        private string GetStandardizedRule(string text)
        {
            // Normalizes the initial code through StrategyData before it is shown in the editor.
            return StrategyData.GetFormalizedIndicatorArraysText(text);
        }
    }
}
