/*
 * Lists the user's saved indicators and serves their right-click actions. Every Refresh overload
 * ignores its argument and reloads the whole list through IndicatorModel.GetMySavedIndicators. The
 * loading flag clears 500 ms after data arrives, or at once on error. The context menu entries
 * publish, delete, view rules or open an indicator. Publish and delete first ask for confirmation
 * in a message box, and on success each sends a refresh message under
 * IndicatorMainViewModel.Token. Selecting or opening an item raises OnIndicatorSelected with its
 * id.
 */
using GalaSoft.MvvmLight.Command;
using log4net;
using Newtonsoft.Json.Linq;
using quant.Controls;
using quant.Models;
using quant.Utils;
using quant.ViewModels.Indicator.common;
using quant.Views.Indicator;
using System;
using System.Collections.Generic;
using System.Windows;

namespace quant.ViewModels.Indicator
{
    class IndicatorSavedItemListViewModel : IndicatorListViewModel
    {
        public delegate void IndicatorSelected(string id);
        /// <summary>
        /// Receives null when the selection is cleared. OpenIndicator invokes it without a null
        /// check, so it needs at least one subscriber there.
        /// </summary>
        public event IndicatorSelected OnIndicatorSelected;

        // listview绑定的对象目前通过直接赋值实现
        private List<IndicatorSavedItemViewModel> itemModelList;
        /// <summary>
        /// A plain List raises no item events, so only assigning a new list through this setter
        /// updates the view.
        /// </summary>
        public List<IndicatorSavedItemViewModel> ItemModelList { get { return itemModelList; } set { itemModelList = value; NotifyPropertyChanged("ItemModelList"); } }

        // 加载标识符
        private bool isLoading = true;
        public bool IsLoading { get { return isLoading; } set { isLoading = value; NotifyPropertyChanged("IsLoading"); NotifyPropertyChanged("IsNotLoading"); } }
        public bool IsNotLoading { get { return !isLoading; } }

        // --------------- 右键菜单项 ---------------

        // 列表项选中的位置
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            set {
                selectedIndex = value;
                // The index must be -1 or inside the current itemModelList. Any other value makes
                // the indexer throw before the event is raised.
                OnIndicatorSelected?.Invoke(selectedIndex == -1 ? null : itemModelList[selectedIndex].Id);
            }
        }

        // 右键菜单项
        private List<ItemsContextMenuData> contextItemList;
        public List<ItemsContextMenuData> ContextItemList
        {
            get
            {
                return contextItemList;
            }
        }

        public IndicatorSavedItemListViewModel()
        {
            itemModelList = new List<IndicatorSavedItemViewModel>();
            InitContextMenu();
            // Loading starts from the constructor, so IsLoading is true from the start.
            RefreshDataByType();
        }

        private void InitContextMenu()
        {
            contextItemList = new List<ItemsContextMenuData>()
            {
                new ItemsContextMenuData(null, "发布指标", indicatorVM => { PublishIndicator(indicatorVM as IndicatorSavedItemViewModel); }),
                new ItemsContextMenuData(null, "删除指标", indicatorVM => {DeleteIndicator(indicatorVM as IndicatorSavedItemViewModel); }),
                new ItemsContextMenuData(null, "查看规则", indicatorVM => {OpenIndicatorRule(indicatorVM as IndicatorSavedItemViewModel); }),
                new ItemsContextMenuData(null, "打开指标", indicatorVM => {OpenIndicator(indicatorVM as IndicatorSavedItemViewModel); }),
            };
        }

        public override void Refresh()
        {
            RefreshDataByType();
        }
        /// <summary>
        /// The type argument is not used; any refresh reloads all saved items.
        /// </summary>
        public override void Refresh(string type)
        {
            RefreshDataByType();
        }
        /// <summary>
        /// The data payload is not used either.
        /// </summary>
        public override void Refresh(JToken data)
        {
            RefreshDataByType();
        }

        private void RefreshDataByType()
        {

            IsLoading = true;
            IndicatorModel.GetMySavedIndicators(data =>
            {
                RefreshListByData(data);
            }, errorMessage => OnError(errorMessage));

        }

        /// <summary>
        /// 使用数据重新填充列表
        /// </summary>
        /// <param name="list"></param>
        private void RefreshListByData(List<SavedIndicatorItem> list)
        {
            List<IndicatorSavedItemViewModel> newItemModelList = new List<IndicatorSavedItemViewModel>();
            foreach (SavedIndicatorItem si in list)
            {
                IndicatorSavedItemViewModel itemViewModel = new IndicatorSavedItemViewModel(si);
                newItemModelList.Add(itemViewModel);
            }
            ItemModelList = newItemModelList;

            // The loading flag stays set for 500 ms after the new list is assigned.
            TimerHelper.SetTimeout(() =>
            {
                IsLoading = false;
            }, 500, false);
        }

        private void OnError(string errorMessage)
        {
            IsLoading = false;
            MainViewModel.PromptVM.ShowFail(errorMessage);
        }


        private void PublishIndicator(IndicatorSavedItemViewModel indicatorVM)
        {
            // Publishing needs confirmation; any answer but Yes does nothing.
            MessageBoxResult result = MessageBox.Show("发布后的指标可以在策略，选股器中使用。", "确认发布", System.Windows.MessageBoxButton.YesNo);
            if(result == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("发布中", int.MaxValue);
                // 发布流程，应先获取指标详情，然后执行发布
                IndicatorModel.GetSavedIndicatorById(indicatorVM.Id, indicator=> {
                    IndicatorModel.PublishIndicator(indicator, new IndicatorPublishParams()
                    {
                        Name = indicator.Name,
                        Description = indicator.Descriptoin,
                        QCoin = indicator.QCoin,
                        TestCases = indicator.TestCases,
                        Type = IndicatorData.GetTypeName(indicator.Type)
                    }, () => {
                        MainViewModel.PromptVM.ShowSuccess("", 1000);
                        SendDefaultNotificationMessageWithToken("refresh", "published", IndicatorMainViewModel.Token);
                    }, (string error)=>
                    {
                        MainViewModel.PromptVM.ShowAlert("发布失败", error, new List<string>() { "知道了" }, null);
                    });
                },(string error)=> {
                    MainViewModel.PromptVM.ShowAlert("发布失败", error, new List<string>() { "知道了" }, null);
                });
            }

        }

        private void DeleteIndicator(IndicatorSavedItemViewModel indicatorVM)
        {
            MessageBoxResult result = MessageBox.Show("确定删除指标公式“" + indicatorVM.Name + "”？此操作不可恢复。", "删除指标", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // 调用接口删除指标
                MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                // The string id is parsed to an integer for the remove call.
                IndicatorModel.RemoveIndicatorById(int.Parse(indicatorVM.Id), () => {
                    // 刷新缓存
                    Guid cachedSourceToken = IndicatorMainViewModel.Token;
                    // Delete sends the "current" tag, while publish sends "published".
                    SendDefaultNotificationMessageWithToken("refresh", "current", cachedSourceToken);
                    MainViewModel.PromptVM.ShowSuccess("", 1000);
                }, (string error) => {
                    MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" }, null);
                });
            }
        }

        private void OpenIndicatorRule(IndicatorSavedItemViewModel indicatorVM)
        {
            MainViewModel.PromptVM.ShowLoading("数据获取中", int.MaxValue);
            // 请求指标详情
            IndicatorModel.GetSavedIndicatorById(indicatorVM.Id, indicator => {
               
                // 已发布的指标按新建指标打开
                if (indicator.IsPublished)
                {
                    indicator.IndicatorID = 0;
                }
                OpenRuleWindow(indicator);
                MainViewModel.PromptVM.ShowSuccess("", 1000);
            }, (string error) => {
                MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new List<string>() { "知道了" }, null);
            });
        }

        private void OpenIndicator(IndicatorSavedItemViewModel indicatorVM)
        {
            // Fires the same event as a selection, with the item's id.
            OnIndicatorSelected(indicatorVM.Id);
        }

		private void OpenRuleWindow(IndicatorData indicator)
		{
			// 使用IndicatorID为零表示新建指标
			IndicatorCreateWindow win = new IndicatorCreateWindow();
			IndicatorCreateWindowModel windowVM = new IndicatorCreateWindowModel(indicator);
			win.DataContext = windowVM;
			// Show opens a modeless window, so several rule windows can be open at once.
			win.Show();
		}
	}
}
