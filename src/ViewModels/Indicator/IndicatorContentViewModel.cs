/*
 * Exposes one IndicatorData to the view as read-only display text and flags, and offers delete and
 * modify commands for it. The display getters read the wrapped object on every access; the
 * constructor replaces a null argument with a new IndicatorData so they always have an object to
 * read. ReviewState and IsRejected combine the automatic review field State with the store review
 * field StoreState. Deleting goes through a confirmation box and IndicatorModel and then
 * broadcasts a refresh message; modifying opens a publish dialog or an edit window, depending on
 * which review rejected the indicator.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MvvmDialogs;
using quant.Models;
using quant.Utils;
using quant.Views.Indicator;

namespace quant.ViewModels.Indicator
{
    class IndicatorContentViewModel : ViewModelBase
    {
        private IndicatorData indicator;
        private bool isStateVisible = false;
        public string Name
        {
            get
            {
                return indicator.Name;
            }
        }
        public string Pattern
        {
            get
            {
                return indicator.Pattern;
            }
        }
        public string FuncName
        {
            get
            {
                // When FunctionName is null or empty, a fixed placeholder text is shown instead;
                // Description does the same with Descriptoin.
                return !string.IsNullOrEmpty(indicator.FunctionName) ? indicator.FunctionName : "未设置函数名";
            }
        }
        public string Type
        {
            get
            {
                return IndicatorData.GetTypeName(indicator.Type);
            }
        }
        public string Description
        {
            get
            {
                return !string.IsNullOrEmpty(indicator.Descriptoin) ? indicator.Descriptoin : "用户未添加指标描述";
            }
        }
        public string ArticleUrl
        {
            get
            {
                return indicator.ArticleUrl;
            }
        }
        public bool HasArticle
        {
            get
            {
                return !string.IsNullOrEmpty(ArticleUrl);
            }
        }
        public bool IsTheme
        {
            get
            {
                return indicator.IsTheme;
            }
        }

        /// <summary>
        /// Set only by the constructor, so it never changes for an instance and raises no change
        /// notification.
        /// </summary>
        public bool IsStateVisible
        {
            get
            {
                return isStateVisible;
            }
        }

        public bool IsRejected
        {
            get
            {
                // Only a published indicator counts as rejected, and either a store rejection or
                // an automatic rejection is enough.
                return indicator.IsPublished && (indicator.StoreState == IndicatorState.STORE_REJECTED || indicator.State == IndicatorState.AUTO_REJECTED);
            }
        }

        public string ReviewState
        {
            get
            {
                // A StoreState of NULL means the store stage has not been entered, so the text
                // comes from the automatic State: audited, rejected, or any other value shown as
                // still in progress. Once StoreState is set, State is ignored and the store
                // outcome decides, with any value other than rejected or audited shown as pending.
                if (indicator.StoreState == IndicatorState.NULL)
                {
                    switch (indicator.State)
                    {
                        case IndicatorState.AUTO_AUDITED:
                            return "发布成功";
                        case IndicatorState.AUTO_REJECTED:
                            return "发布失败";
                        default:
                            return "发布中";
                    }
                }
                switch (indicator.StoreState)
                {
                    case IndicatorState.STORE_REJECTED:
                        return "提及到超市失败";
                    case IndicatorState.STORE_AUDITED:
                        return "成功提交到指标超市";
                    default:
                        return "提交到超市中";
                }
            }
        }
        public string ReviewComment
        {
            get
            {
                return indicator.StateDesc;
            }
        }

        public IndicatorContentViewModel(IndicatorData indicator, bool isStateVisible = false)
        {
            this.indicator = indicator ?? new IndicatorData();
            this.isStateVisible = isStateVisible;
        }

        /// <summary>
        /// Adapts the callback-based IndicatorModel.GetSavedIndicatorById into a Promise, looking
        /// up by the wrapped indicator's IndicatorID; the lambda parameter named indicator is the
        /// fetched object, not the field.
        /// </summary>
        private Promise<IndicatorData, string> GetIndicatorData()
        {
            return new Promise<IndicatorData, string>((resolve, reject) =>
            {
                IndicatorModel.GetSavedIndicatorById(indicator.IndicatorID.ToString(), (IndicatorData indicator) =>
                {
                    resolve(indicator);
                }, (string error) =>
                {
                    reject(error);
                });
            });
        }
        private void DeleteIndicator()
        {
            // Nothing is sent to IndicatorModel unless the user answers Yes.
            if (MessageBox.Show("确定删除此指标公式？此操作不可恢复。", "删除指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("删除中");
                IndicatorModel.RemoveIndicatorById(indicator.IndicatorID, () =>
                {
                    // On success a "refresh" notification with "current" is sent under
                    // IndicatorMainViewModel.Token so listeners holding that token can reload; the
                    // loading prompt is then replaced by a success prompt.
                    SendDefaultNotificationMessageWithToken("refresh", "current", IndicatorMainViewModel.Token);
                    MainViewModel.PromptVM.ShowSuccess();
                }, (string error) =>
                {
                    MainViewModel.PromptVM.ShowAlert("删除失败", error, new System.Collections.Generic.List<string> { "知道了" });
                });
            }
        }

        private void ModifyIndicator()
        {
            // The store rejection is checked first, so an indicator rejected by both reviews opens
            // the publish dialog with the current data. Only an automatic rejection reloads the
            // saved copy by id and opens it in a new create window; any other state does nothing.
            if (indicator.StoreState == IndicatorState.STORE_REJECTED)
            {
                var viewModel = new IndicatorPublishDialogModel(indicator);
                var dialogService = new DialogService();
                dialogService.ShowDialog<IndicatorPublishDialog>(this, viewModel);
            }
            else if (indicator.State == IndicatorState.AUTO_REJECTED)
            {
                MainViewModel.PromptVM.ShowLoading("数据加载中");
                GetIndicatorData().Then((indicator) =>
                {
                    var createWindow = new IndicatorCreateWindow();
                    var viewModel = new IndicatorCreateWindowModel(indicator);
                    createWindow.DataContext = viewModel;
                    createWindow.Show();
                    // The loading toast is closed only after the window is shown; on failure an
                    // alert replaces it instead.
                    MainViewModel.PromptVM.CloseToast();
                }, (string error) =>
                {
                    MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new System.Collections.Generic.List<string> { "知道了" });
                });
            }
        }

        public ICommand RemoveSubscriptionCmd
        {
            get
            {
                // Each read of the property builds a new RelayCommand that simply forwards to the
                // private method.
                return new RelayCommand(() =>
                {
                    DeleteIndicator();
                });
            }
        }

        public ICommand ModifyIndicatorCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ModifyIndicator();
                });
            }
        }
    }
}
