/*
 * Backs a modal save-as dialog that edits the name and description of a strategy JSON token. The
 * fields start from the token's current name and description, and the Name setter only accepts
 * letters, digits and CJK ideographs. ConfirmCommand flashes IsNameValid when the name is empty.
 * Otherwise it writes the name and description back into the token, starts
 * StrategyModel.SaveStrategy and closes the window at once, leaving the result to the prompt view
 * model and successCallback.
 */
using GalaSoft.MvvmLight;
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    /// <summary>
    /// Dialog API：策略另存为
    /// </summary>
    class StrategySaveAsDialogModel : ViewModelBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        public bool? DialogResult => true;

        public string Title => "另存为";

        public string CancelTitle => "取消";

        public string ConfirmTitle => "保存";

        private bool isNameValid;
        /// <summary>
        /// Toggled false and true by ConfirmCommand to flash the name field when the name is empty.
        /// </summary>
        public bool IsNameValid
        {
            get => isNameValid;
            set
            {
                this.isNameValid = value;
                this.NotifyPropertyChanged("IsNameValid");
            }
        }
        private string name;
        public string Name
        {
            get => name;
            set
            {
                // Matches any run of characters outside A–Z, a–z, 0–9 and U+4E00–U+9FFF.
                Regex r = new Regex("[^A-Za-z0-9\u4e00-\u9fff]+");
                // A rejected value such as "ab-1" leaves the previous name in place; null becomes
                // "" for the test, so null and empty are both stored.
                if (!r.IsMatch(value ?? ""))
                {
                    this.name = value;
                }
                // Raised even when the value is rejected, so the binding reads back the kept name.
                this.NotifyPropertyChanged("Name");
            }
        }
        private string description;
        public string Description
        {
            get => description;
            set
            {
                this.description = value;
                this.NotifyPropertyChanged("Description");
            }
        }

        private PromptViewModel pVM;
        private JToken strategy;
        private Action<JToken> successCallback;
        public StrategySaveAsDialogModel(PromptViewModel pVM, JToken strategy, Action<JToken> successCallback)
        {
            this.pVM = pVM;
            this.strategy = strategy;
            this.successCallback = successCallback;
            // Assigned to the field directly, so the initial name bypasses the character filter in
            // the Name setter.
            this.name = JSONHelper.GetDataByName<string>(this.strategy, "name", JTokenType.None) ;
            this.description = JSONHelper.GetDataByName<string>(this.strategy, "description", JTokenType.None);
            this.isNameValid = true;
        }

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

        public ICommand ConfirmCommand
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    if (string.IsNullOrEmpty(this.name))
                    {
                        // Alternates IsNameValid with the arguments 150 and 4, ending on true, and
                        // nothing is saved.
                        TimerHelper.SetIntervalForTimesInTurns(() =>
                        {
                            this.IsNameValid = false;
                        }
                        , () =>
                        {
                            this.IsNameValid = true;
                        }, 150, 4, false, false);
                        return;
                    }
                    this.pVM.ShowLoading("正在保存，请稍后", int.MaxValue);
                    // Writes into the caller's token in place before saving, so the changes remain
                    // even if the save fails.
                    strategy["name"] = this.name;
                    strategy["description"] = this.description;
                    StrategyModel.SaveStrategy(this.strategy, false).Then((JToken data) =>
                    {
                        // Passes on the token returned by the save, not the edited input.
                        this.successCallback?.Invoke(data);
                        this.pVM.ShowSuccess("", 1000);
                    }, (error) =>
                    {
                        this.pVM.ShowAlert("保存失败", error, new System.Collections.Generic.List<string> { "知道了" }, null);
                    });
                    // Runs right after the save starts, without waiting for its result.
                    window.Close();
                });
            }
        }
    }
}
