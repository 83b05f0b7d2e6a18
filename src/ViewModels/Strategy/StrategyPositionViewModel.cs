/*
 * Loads and shows a strategy's backtest positions: a pie chart image and a table of holdings.
 * RefreshById fetches the data at most once unless it is forced, and the refresh command always
 * forces it. StrategyPositionItem turns each position into display strings and colours. When the
 * stocks are not visible to the user, names, costs and profit are masked and only each position's
 * percentage is shown.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyPositionViewModel : StateViewModelBase, IRefreshable
    {
        /// <summary>
        /// Set before the request completes, so repeated RefreshById calls while a load is pending,
        /// or after one has failed, are skipped unless ignoreLoaded is true.
        /// </summary>
        private bool isLoaded;
        private string strategyId;
        private JToken positionJSON;
        private List<StrategyPositionItem> stockItems;

        public ImageSource Image
        {
            get
            {
                // Before any data has loaded, the chain yields null, which is passed on together
                // with the blank fallback path.
                var json = positionJSON?["charts"]?["positions_pie_url"]?.ToString();
                return ImageHelper.GetImage(json, "..\\..\\assets\\images\\blank.jpg", delegate (ImageSource imagePath)
                {
                    // The assignment only raises PropertyChanged, so the binding calls the getter
                    // again to pick up the loaded image.
                    Image = imagePath;
                });
            }
            set
            {
                NotifyPropertyChanged("Image");
            }
        }
        
        public List<StrategyPositionItem> StockItems
        {
            get { return stockItems; }
            set
            {
                stockItems = value;
                NotifyPropertyChanged("StockItems");
            }
        }

        public StrategyPositionViewModel(string strategyId, bool isLoadingImmediately = false)
        {
            this.strategyId = strategyId;
            if (isLoadingImmediately)
            {
                RefreshById(strategyId);
            }
        }

        /// <summary>
        /// A null id keeps the previously stored one. With no id at all, the view model goes to the
        /// waiting state and sends nothing.
        /// </summary>
        public void RefreshById(string id = null, bool ignoreLoaded = false)
        {
            if (isLoaded && !ignoreLoaded) return;
            if (id != null)
            {
                strategyId = id;
            }
            if (string.IsNullOrEmpty(strategyId))
            {
                IsWaiting = true;
                return;
            }
            IsLoading = true;
            isLoaded = true;
            StrategyModel.GetStrategyBacktestPositions(strategyId).Then(delegate (JToken data)
            {
                // Results are applied after a 200 ms delay. NotifyAll then makes the chart re-read
                // the newly stored positionJSON.
                TimerHelper.SetTimeout(delegate ()
                {
                    IsSuccessful = true;
                    positionJSON = data;
                    StockItems = CreateItemListByJSON(data["positions"], data["stock_visible"] != null && (bool)data["stock_visible"]);
                    NotifyAll();
                }, 200);
            }, delegate (string error)
            {
                // isLoaded stays true here, so only RefreshCmd, which forces a reload, retries
                // after a failure.
                IsFailed = true;
            });
        }

        private List<StrategyPositionItem> CreateItemListByJSON(JToken itemsJSON, bool isStockVisible)
        {
            List<StrategyPositionItem> list = new List<StrategyPositionItem>();
            // A missing or empty positions array produces one cash row at 100%, so the table is
            // never empty.
            if(itemsJSON == null || ((JArray)itemsJSON).Count == 0)
            {
                list.Add(new StrategyPositionItem { StockName = "现金", BoardLot = "100%", CostPrice = "--", ProfitAndLoss = "--" });
            }
            else
            {
                foreach (JToken item in (JArray)itemsJSON)
                {
                    list.Add(new StrategyPositionItem(item, isStockVisible));
                }
            }
            return list;
        }

        private void NotifyAll()
        {
            NotifyPropertyChanged("Image");
        }

        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Always forces a reload for the current id, bypassing the isLoaded check.
                    RefreshById(strategyId, true);
                });
            }
        }
    }

    /// <summary>
    /// Display row for one position. Each of the four columns has a text, a foreground colour and a
    /// background colour. The parameterless constructor sets every colour to the defaults, and
    /// callers fill in the text.
    /// </summary>
    class StrategyPositionItem
    {
        public static readonly string COLOR_NORMAL = "#333333"; // 一般
        public static readonly string COLOR_TRANSPARENT = "transparent"; // 透明
        public static readonly string COLOR_RED = "red"; // 股票上涨、盈亏
        public static readonly string COLOR_GREEN = "green"; // 股票下跌、盈亏

        private string stockName;
        private string stockNameColor;
        private string stockNameBackgroundColor;
        private string boardLot; // 手（1手 = 100股） 以及 一个股票配置的百分比
        private string boardLotColor;
        private string boardLotBackgroundColor;
        private string costPrice; // 持仓成本
        private string costPriceColor;
        private string costPriceBackgroundColor;
        private string profitAndLoss;
        private string profitAndLossColor;
        private string profitAndLossBackgroundColor;

        public string StockName
        {
            get { return stockName; }
            set { stockName = value; }
        }
        public string StockNameColor
        {
            get { return stockNameColor; }
            set { stockNameColor = value; }
        }
        public string StockNameBackgroundColor
        {
            get { return stockNameBackgroundColor; }
            set { stockNameBackgroundColor = value; }
        }

        public string BoardLot
        {
            get { return boardLot; }
            set { boardLot = value; }
        }
        public string BoardLotColor
        {
            get { return boardLotColor; }
            set { boardLotColor = value; }
        }
        public string BoardLotBackgroundColor
        {
            get { return boardLotBackgroundColor; }
            set { boardLotBackgroundColor = value; }
        }

        public string CostPrice
        {
            get { return costPrice; }
            set { costPrice = value; }
        }
        public string CostPriceColor
        {
            get { return costPriceColor; }
            set { costPriceColor = value; }
        }
        public string CostPriceBackgroundColor
        {
            get { return costPriceBackgroundColor; }
            set { costPriceBackgroundColor = value; }
        }

        public string ProfitAndLoss
        {
            get { return profitAndLoss; }
            set { profitAndLoss = value; }
        }
        public string ProfitAndLossColor
        {
            get { return profitAndLossColor; }
            set { profitAndLossColor = value; }
        }
        public string ProfitAndLossBackgroundColor
        {
            get { return profitAndLossBackgroundColor; }
            set { profitAndLossBackgroundColor = value; }
        }

        public StrategyPositionItem()
        {
            stockNameColor = COLOR_NORMAL;
            stockNameBackgroundColor = COLOR_TRANSPARENT;
            boardLotColor = COLOR_NORMAL;
            boardLotBackgroundColor = COLOR_TRANSPARENT;
            costPriceColor = COLOR_NORMAL;
            costPriceBackgroundColor = COLOR_TRANSPARENT;
            profitAndLossColor = COLOR_NORMAL;
            profitAndLossBackgroundColor = COLOR_TRANSPARENT;
        }

        /// <summary>
        /// Every branch sets both colours of its column, because this constructor does not run the
        /// default one. With isStockVisible false, three columns become the grey masked placeholder
        /// and the lot column shows the position's percentage.
        /// </summary>
        public StrategyPositionItem(JToken json, bool isStockVisible)
        {
            if (isStockVisible)
            {
                stockName = json["stockname"].ToString();
                stockNameColor = COLOR_NORMAL;
                stockNameBackgroundColor = COLOR_TRANSPARENT;
            }
            else
            {
                stockName = "订阅后可见";
                stockNameColor = "#999999";
                stockNameBackgroundColor = "#CCCCCC";
            }


            if (isStockVisible)
            {
                // Converts shares to board lots of 100 and truncates the result, so a quantity of
                // 350 gives 3 lots.
                boardLot = (int)(double.Parse(json["quantity"].ToString()) / 100) + "手";
                boardLotColor = COLOR_NORMAL;
                boardLotBackgroundColor = COLOR_TRANSPARENT;
            }
            else
            {
                boardLot = NumberHelper.GetPercentNumberString(double.Parse(json["percent"].ToString()), 2);
                boardLotColor = COLOR_NORMAL;
                boardLotBackgroundColor = COLOR_TRANSPARENT;
            }
            
            if (isStockVisible)
            {
                // Formats with two decimals, so 12.3 becomes "12.30".
                costPrice = double.Parse(json["cost"].ToString()).ToString("f2");
                costPriceColor = COLOR_NORMAL;
                costPriceBackgroundColor = COLOR_TRANSPARENT;
            }
            else
            {
                costPrice = "订阅后可见";
                costPriceColor = "#999999";
                costPriceBackgroundColor = "#CCCCCC";
            }

            if (isStockVisible)
            {
                // A missing "returns" field is turned into the text "null", which fails to parse
                // and becomes NaN, so the cell shows "--".
                double returns; if (!double.TryParse(json["returns"] == null ? "null" : json["returns"].ToString(), out returns)) returns = double.NaN;
                if (double.IsNaN(returns))
                {
                    profitAndLoss = "--";
                    profitAndLossColor = COLOR_NORMAL;
                    profitAndLossBackgroundColor = COLOR_TRANSPARENT;
                }
                else
                {
                    // The value is a ratio. For example, 0.1234 gives "12.34%". Zero or positive
                    // values are red and negative values are green.
                    profitAndLoss = (returns * 100).ToString("f2") + "%";
                    profitAndLossColor = returns >= 0 ? COLOR_RED : COLOR_GREEN;
                    profitAndLossBackgroundColor = COLOR_TRANSPARENT;
                }
            }
            else
            {
                profitAndLoss = "订阅后可见";
                profitAndLossColor = "#999999";
                profitAndLossBackgroundColor = "#CCCCCC";
            }
        }
    }
}
