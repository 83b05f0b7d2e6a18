/*
 * Loads a strategy's per-stock backtest profit and loss results and exposes them as a bindable
 * list that can be flipped between two orders. RefreshById sends three StrategyModel requests
 * together. It joins the profitable array with the reversed loss array and reads a stock_visible
 * flag from the third reply. CreateItemListByJSON turns each JSON entry into a
 * StrategyProfitAndLossItem, which formats the stock name, order count and return as ColoredText.
 * Two list objects are kept, one a reversed copy of the other. ReverseCmd swaps StockList between
 * them, and ReverseTitle tells which one is shown by comparing references.
 */
namespace quant.ViewModels.Strategy
{
    using Models;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Utils;

    internal class StrategyProfitAndLossViewModel : ViewModels.common.StateViewModelBase, ViewModels.common.IRefreshable
    {
        /// <summary>
        /// Set before the requests go out, so a second RefreshById without isForced is ignored even
        /// if the first one failed; only RefreshCmd's forced call retries.
        /// </summary>
        private bool isLoaded;
        private string strategyId;

        /// <summary>
        /// Built on each load: decListBackup holds the joined list, ascListBackup a reversed copy
        /// of it, and stockListBackup the same object as decListBackup.
        /// </summary>
        private List<StrategyProfitAndLossItem> ascListBackup;
        private List<StrategyProfitAndLossItem> decListBackup;
        private List<StrategyProfitAndLossItem> stockListBackup;

        private List<StrategyProfitAndLossItem> stockList;
        public List<StrategyProfitAndLossItem> StockList
        {
            get { return stockList; }
            set { stockList = value; NotifyPropertyChanged("StockList"); }
        }

        /// <summary>
        /// Compares references, not contents: it shows the up-arrow title only while StockList is
        /// the ascListBackup object itself, so the initial empty list and decListBackup both give
        /// the down-arrow title.
        /// </summary>
        public string ReverseTitle
        {
            get
            {
                return stockList == ascListBackup ? "盈亏↑" : "盈亏↓";
            }
        }

        public StrategyProfitAndLossViewModel(string strategyId, bool isLoadingImmediately = false)
        {
            this.strategyId = strategyId;
            stockList = new List<StrategyProfitAndLossItem>();

            if (isLoadingImmediately)
            {
                RefreshById();
            }
        }

        public void RefreshById(string id = null, bool isForced = false)
        {
            if (isLoaded && !isForced)
            {
                return;
            }
            if (id != null)
            {
                strategyId = id;
            }

            // An empty id marks the view as waiting and returns before isLoaded is set, so a later
            // call with an id can still load.
            if (string.IsNullOrEmpty(strategyId))
            {
                IsWaiting = true;
                return;
            }

            isLoaded = true;
            IsLoading = true;

            var tasks = new List<Promise<JToken, string>>();
            tasks.Add(StrategyModel.GetStrategyBacktestProfitableStocks(strategyId, 0));
            tasks.Add(StrategyModel.GetStrategyBacktestLossStocks(strategyId, 0));
            tasks.Add(StrategyModel.GetStrategyBacktestProfitAndLossStocks(strategyId));

            // The handler indexes the replies in task order: datas[0] is the profitable array,
            // datas[1] the loss array and datas[2] the object carrying stock_visible.
            Promise<JToken, string>.All(tasks)
                .Then(delegate (List<JToken> datas)
                {
                    List<JToken> profitableJSON = ((JArray)datas[0]).ToList<JToken>();
                    List<JToken> lossJSON = ((JArray)datas[1]).ToList<JToken>();
                    // The loss array is reversed before it is appended after the profitable
                    // entries, e.g. profitable [A, B] and loss [C, D] give [A, B, D, C].
                    lossJSON.Reverse();
                    // A missing stock_visible key counts as false, which hides the stock name in
                    // every item.
                    bool isStockVisible = datas[2]["stock_visible"] != null && (bool)(datas[2]["stock_visible"]);

                    var itemsJSON = profitableJSON.Concat<JToken>(lossJSON).ToList<JToken>();

                    // Building the lists, setting IsSuccessful and assigning StockList all run in
                    // a callback that TimerHelper.SetTimeout schedules 10 ms later, not in the
                    // promise handler itself.
                    TimerHelper.SetTimeout(() =>
                    {
                        IsSuccessful = true;
                        decListBackup = CreateItemListByJSON(itemsJSON, isStockVisible);
                        // GetRange(0, Count) makes a new list, so reversing it leaves
                        // decListBackup in its joined order.
                        ascListBackup = decListBackup.GetRange(0, decListBackup.Count);
                        ascListBackup.Reverse();
                        stockListBackup = decListBackup;

                        StockList = stockListBackup;
                    }, 10);
                }, delegate (string error)
                {
                    // On failure isLoaded stays true, so only a forced refresh requests the data
                    // again.
                    Console.WriteLine("发生错误: {0}", error);
                    IsFailed = true;
                });
        }


        private List<StrategyProfitAndLossItem> CreateItemListByJSON(List<JToken> itemsJSON, bool isStockVisible)
        {
            var itemList = new List<StrategyProfitAndLossItem>();
            if (itemsJSON != null)
            {
                foreach (var itemJSON in itemsJSON)
                {
                    // An entry whose constructor throws, for example one without stockname or
                    // order_count, is dropped while the rest still load; a null input gives an
                    // empty list.
                    try
                    {
                        itemList.Add(new StrategyProfitAndLossItem(itemJSON, isStockVisible));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return itemList;
        }


        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RefreshById(strategyId, true);
                });
            }
        }

        public ICommand ReverseCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Any list other than decListBackup switches back to it; before the first load
                    // both backups are null, so this assigns null. ReverseTitle is computed, so it
                    // needs its own notification.
                    StockList = (stockList == decListBackup) ? ascListBackup : decListBackup;
                    NotifyPropertyChanged("ReverseTitle");
                });
            }
        }
    }

    internal class StrategyProfitAndLossItem
    {
        private ColoredText stock;
        private ColoredText times;
        private ColoredText profit;


        public ColoredText Stock { get { return stock; } }
        public ColoredText Times { get { return times; } }
        public ColoredText Profit { get { return profit; } }

        public StrategyProfitAndLossItem()
        {
            stock.Text = "";
            stock.Color = ColoredText.COLOR_NORMAL;
            stock.BackgroundColor = ColoredText.COLOR_TRANSPARENT;

            times.Text = "";
            times.Color = ColoredText.COLOR_NORMAL;
            times.BackgroundColor = ColoredText.COLOR_TRANSPARENT;

            profit.Text = "";
            profit.Color = ColoredText.COLOR_NORMAL;
            profit.BackgroundColor = ColoredText.COLOR_TRANSPARENT;
        }

        public StrategyProfitAndLossItem(JToken json, bool isStockVisible)
        {
            stock = new ColoredText();
            // When stocks are not visible, the name is replaced by a fixed placeholder in gray
            // text on a gray background.
            if (isStockVisible)
            {
                stock.Text = json["stockname"].ToString();
            }
            else
            {
                stock.Text = "订阅后可见";
                stock.Color = "#999999";
                stock.BackgroundColor = "#CCCCCC";
            }


            times = new ColoredText(json["order_count"].ToString());

            double profitNumber = (double)json["returns"];
            // Zero and positive returns are red, negative ones green.
            profit = new ColoredText(NumberHelper.GetPercentNumberString(profitNumber, 2),
                                    profitNumber >= 0 ? ColoredText.COLOR_RED : ColoredText.COLOR_GREEN);
        }
    }
}
