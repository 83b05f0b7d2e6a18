/*
 * Edits one indicator test case, made of a stock symbol, a stock name and a year, and offers up to
 * eleven name suggestions. A static list of available stocks and a name-to-stock map are loaded
 * through StockSummary.GetAvailableStockList. The static constructor starts the load, and each
 * instance constructor calls it again while the list is still null or empty. Setting a stock name
 * sets the symbol from the map, or null when the name is unknown, and refills MatchedStockList.
 * GetRandomTestCase picks a random stock and year, and falls back to a fixed index symbol while
 * the stock list is not yet loaded.
 */
using quant.Models;
using quant.Utils;
using System.Collections.Generic;

namespace quant.ViewModels.Indicator
{
    class IndicatorTestCaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Seeded once from the current Unix time and shared by all instances.
        /// </summary>
        private static System.Random random = new System.Random(DateTimeHelper.ConvertDateTimeToUnixTime(System.DateTime.Now));
        private static StockSummary[] availableStocks;
        /// <summary>
        /// Keyed by stock name, so a later stock with the same name overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, StockSummary> availableStocksMap = new Dictionary<string, StockSummary>();
        private IndicatorTestCase itc;
        private List<string> matchedStockList;

        static IndicatorTestCaseViewModel()
        {
            InitAvailableStocks();
        }

        public static IndicatorTestCase GetRandomTestCase()
        {
            IndicatorTestCase result = new IndicatorTestCase();
            if (availableStocks == null || availableStocks.Length < 1)
            {
                result.Symbol = "SH000001";
                result.Stockname = "上证综指";
            }
            else
            {
                // The upper bound of Random.Next is exclusive, so any index from 0 to Length-1 can
                // be picked.
                StockSummary stock = availableStocks[random.Next(0, availableStocks.Length)];
                result.Symbol = stock.Symbol;
                result.Stockname = stock.Stockname;
            }

            List<int> availableYears = IndicatorTestCase.GetDefaultAvailableIntYears();
            result.Year = availableYears[random.Next(0, availableYears.Count)];

            return result;
        }

        /// <summary>
        /// 初始化所有可选标的信息
        /// </summary>
        public static void InitAvailableStocks()
        {
            // Only a stored non-empty list stops a new request. If the data callback has not run
            // yet, each call starts another request.
            if (availableStocks != null && availableStocks.Length > 0)
            {
                return;
            }
            StockSummary.GetAvailableStockList(data =>
            {
                availableStocks = data;
                for (int i = 0, l = availableStocks.Length; i < l; i++)
                {
                    StockSummary ss = availableStocks[i];
                    availableStocksMap[ss.Stockname] = ss;
                }
            }, null);
        }

        public IndicatorTestCaseViewModel(IndicatorTestCase itc)
        {
            this.itc = itc;
            InitAvailableStocks();
        }

        // 服务标的代码
        public string Symbol
        {
            get { return itc.Symbol; }
            set
            {
                itc.Symbol = value;
                NotifyPropertyChanged("Symbol");
            }
        }
        // 服务标的名称
        public string Stockname
        {
            get { return itc.Stockname; }
            set
            {
                // Exact name lookup. A partial name finds no map entry and clears Symbol, while
                // the full name sets it.
                if (value != null && availableStocksMap.ContainsKey(value))
                {
                    Symbol = availableStocksMap[value].Symbol;
                }
                else
                {
                    Symbol = null;
                }
                itc.Stockname = value;
                List<string> matchedList = new List<string>();
                int limit = 10;
                // Before the stock list loads, the loop runs zero times and the suggestions are
                // empty.
                for (int i = 0, l = availableStocks?.Length ?? 0; i < l; i++)
                {
                    if (availableStocks[i].Match(value))
                    {
                        matchedList.Add(availableStocks[i].Stockname);
                        // The limit is checked after adding, so up to 11 names are kept.
                        if (matchedList.Count > limit)
                        {
                            break;
                        }
                    }
                }
                MatchedStockList = matchedList;
                NotifyPropertyChanged("Stockname");
            }
        }
        /// <summary>
        /// 用例选择的股票年度
        /// </summary>
        public string Year
        {
            get { return itc.Year.ToString(); }
            // Expects numeric text such as an entry of YearList; int.Parse throws otherwise.
            set { itc.Year = int.Parse(value); NotifyPropertyChanged("Year"); }
        }
        public IndicatorTestCase TestCase
        {
            get { return itc; }
            set
            {
                itc = value;
                // Swapping the wrapped case clears the suggestions and re-raises the three fields,
                // but TestCase itself is not raised.
                MatchedStockList = new List<string>();
                NotifyPropertyChanged("Symbol");
                NotifyPropertyChanged("Stockname");
                NotifyPropertyChanged("Year");
            }
        }
        public List<string> YearList
        {
            get { return IndicatorTestCase.GetDefaultAvailableStringYears(); }
        }

        public List<string> MatchedStockList { get { return matchedStockList; } set { matchedStockList = value; NotifyPropertyChanged("MatchedStockList"); } }

    }
}
