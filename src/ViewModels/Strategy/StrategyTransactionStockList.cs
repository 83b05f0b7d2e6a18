/*
 * Loads a strategy's backtest transactions and turns them into display rows.
 * StrategyTransactionViewModel fetches once per id through StrategyModel, and 300 ms after the
 * data arrives it turns the "orders" array into StrategyTransactionItem rows, reverses them and
 * publishes them as StockList. Each item formats its JSON fields into ColoredText cells, and hides
 * the stock name behind a gray placeholder unless the response marks stocks visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;

namespace quant.ViewModels.Strategy
{
    class StrategyTransactionViewModel : StateViewModelBase, IRefreshable
    {
        // private field
        private bool isLoaded;
        private bool isLoadingMore;

        private string strategyId;

        private int loadedCount;
        
        /// <summary>
        /// The same list instance that StockList is set to after it is reversed.
        /// </summary>
        private List<StrategyTransactionItem> stockListBackup;
        private List<StrategyTransactionItem> stockList;

        // public interface
        public List<StrategyTransactionItem> StockList
        {
            get { return stockList; }
            set
            {
                stockList = value;
                this.NotifyPropertyChanged("StockList");
            }
        }

        public bool IsLoadingMore
        {
            get { return isLoadingMore; }
            set
            {
                isLoadingMore = value;
                this.NotifyPropertyChanged("IsLoadingMore");
            }
        }

        // settings
        private readonly int eachLoadCount = 50;

        public StrategyTransactionViewModel(string strategyId, bool isLoadingImmediately = false)
        {
            this.strategyId = strategyId;

            isLoadingMore = false;
            loadedCount = 0;

            stockList = new List<StrategyTransactionItem>();

            // Without immediate loading, the first RefreshById call starts the fetch.
            if (isLoadingImmediately)
            {
                RefreshById();
            }
        }

        public void RefreshById(string id = null, bool isForced = false)
        {
            // Once a load has started, later calls return at once unless isForced is true, which
            // RefreshCmd passes.
            if (isLoaded && !isForced)
            {
                return;
            }

            // A passed id replaces the stored one before the empty check, so a view model built
            // without an id can still load.
            if (id != null)
            {
                strategyId = id;
            }

            // no id
            if (string.IsNullOrEmpty(strategyId))
            {
                // With no id the view shows the waiting state and isLoaded stays false, so a later
                // call can still load.
                IsWaiting = true;
                return;
            }

            // Set before the request, so a failed load also blocks unforced calls until a forced
            // refresh.
            isLoaded = true;
            IsLoading = true;

            StrategyModel.GetStrategyBacktestTransctions(strategyId)
                .Then(data =>
                {
                    TimerHelper.SetTimeout(() => {
                        IsSuccessful = true;
                        // An absent "stock_visible" field counts as false, so stock names stay
                        // hidden.
                        stockListBackup = CreateItemListByJSON(data["orders"], data["stock_visible"] != null && (bool)data["stock_visible"]);

                        // List.Reverse works in place, so the last order in the JSON becomes the
                        // first row.
                        stockListBackup.Reverse();
                        StockList = stockListBackup;

                        loadedCount += eachLoadCount;
                    }, 300);
                },
                error =>
                {
                    // Only the failed flag is set; the previous StockList is kept.
                    IsFailed = true;
                });
        }

        private List<StrategyTransactionItem> CreateItemListByJSON(JToken itemsJSON, bool isStockVisible)
        {
            List<StrategyTransactionItem> itemList = new List<StrategyTransactionItem>();

            // A null orders token yields an empty list, while a non-array token makes the JArray
            // cast throw outside the per-item try.
            if (itemsJSON != null)
            {
                foreach (JToken itemJSON in (JArray)itemsJSON)
                {
                    // An order whose fields fail to parse is skipped, so one bad entry does not
                    // discard the rest.
                    try
                    {
                        itemList.Add(new StrategyTransactionItem(itemJSON, isStockVisible));
                    }
                    catch
                    {
                        continue;
                    }
                }
            }

            return itemList;
        }

        public ICommand RefreshCmd
        {
            // Reloads with the current id and bypasses the isLoaded guard.
            get { return new RelayCommand(() => RefreshById(strategyId, true)); }
        }
    }

    /// <summary>
    /// One table row built from an order's JSON; its cells are read-only after construction.
    /// </summary>
    class StrategyTransactionItem
    {
        private ColoredText date;
        private ColoredText stock;
        private ColoredText price;
        private ColoredText action;
        private ColoredText equity;

        public ColoredText Date
        {
            get { return date; }
        }

        public ColoredText Stock
        {
            get { return stock; }
        }

        public ColoredText Price
        {
            get { return price; }
        }

        public ColoredText Action
        {
            get { return action; }
        }

        public ColoredText Equity
        {
            get { return equity; }
        }

        public StrategyTransactionItem()
        {
        }

        public StrategyTransactionItem(JToken json, bool isStockVisible)
        {
            // stock
            stock = new ColoredText();
            // stockname is read only when stocks are visible; otherwise a placeholder is shown in
            // light text on gray.
            if (isStockVisible)
            {
                stock.Text = json["stockname"].ToString();
            }
            else
            {
                stock.Text = "订阅后可见";
                stock.Color = ColoredText.COLOR_LIGHT_WHITE;
                stock.BackgroundColor = ColoredText.COLOR_GRAY;
            }

            // date
            date = new ColoredText(DateTimeHelper.ConvertISOStringToDateTime(json["date"].ToString()).ToString("yy-MM-dd"));

            // price
            price = new ColoredText(double.Parse(json["price"].ToString()).ToString("f2"));

            // action
            int quantity = (int)double.Parse(json["quantity"].ToString());
            // Quantity is parsed as a double and truncated, so "3.0" gives 3 and a red buy label;
            // zero or a negative value such as -3 gives a green sell label, with the absolute
            // value formatted by NumberHelper.
            action = new ColoredText(quantity > 0 ? "买入" + NumberHelper.GetChineseNumberString(Math.Abs(quantity), 2) + "手" : "卖出" + NumberHelper.GetChineseNumberString(Math.Abs(quantity), 2) + "手", quantity > 0 ? ColoredText.COLOR_RED : ColoredText.COLOR_GREEN);

            // equity
            equity = new ColoredText(NumberHelper.GetChineseNumberString((double)json["equity"], 2));
        }
    }

    /// <summary>
    /// Text plus foreground and background colors kept as plain strings, either color names or hex
    /// codes.
    /// </summary>
    class ColoredText
    {
        public static readonly string COLOR_NORMAL = "#333333";
        public static readonly string COLOR_TRANSPARENT = "transparent";
        public static readonly string COLOR_RED = "red";
        public static readonly string COLOR_GREEN = "green";

        public static readonly string COLOR_GRAY = "#CCCCCC";
        public static readonly string COLOR_LIGHT_WHITE = "#999999";
        public static readonly string COLOR_DARK_GRAY = "#666666";

        private string text;
        private string color;
        private string backgroundColor;
        
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string Color
        {
            get { return color; }
            set { color = value; }
        }

        public string BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        public ColoredText()
        {
            text = "";
            color = COLOR_NORMAL;
            backgroundColor = COLOR_TRANSPARENT;
        }

        /// <summary>
        /// A null color argument falls back to the parameterless defaults, so new ColoredText("x")
        /// has the normal color on a transparent background.
        /// </summary>
        public ColoredText(string text, string color = null, string backgroundColor = null)
        {
            this.text = text;
            this.color = color != null ? color : COLOR_NORMAL;
            this.backgroundColor = backgroundColor != null ? backgroundColor : COLOR_TRANSPARENT;
        }
    }
}
