/*
 * Loads the full stock list once through ResourceManager and parses each entry into symbol, name
 * and short forms. The result is kept in a static cache for later calls, and Match tests a search
 * text against one entry.
 */
using System;
using quant.Utils.ResourceManager;
using Newtonsoft.Json.Linq;

namespace quant.Models
{
	/// <summary>
	/// 股票代码缩略信息
	/// </summary>
	internal class StockSummary
	{
		// 带缓存的全部代码列表
		private static StockSummary[] availableStockList;

		public string Stockname;
		public string Symbol;
		public string[] Shorts;

		// 获取列表
		public static void GetAvailableStockList(
			Action<StockSummary[]> successCallback,
			Action<string> errorCallback)
		{

			// A cached non-empty list is handed back synchronously. An empty list counts as not
			// cached, so it is requested again.
			if (availableStockList != null && availableStockList.Length != 0) {
				successCallback?.Invoke(availableStockList);
				return;
			}

			ResourceManager.RequestWithCache("stock", "getStocks", null,
				(data) => {
					JArray jsonList = (JArray)data;
					availableStockList = new StockSummary[jsonList.Count];
					char[] delimiter1 = new char[]{':'};
					char[] delimiter2 = new char[]{','};
					for (int i = 0, length = jsonList.Count; i < length; i++)
					{
						// Each entry is text such as "code:name:s1,s2", which becomes Symbol
						// "code", Stockname "name" and Shorts ["s1", "s2"].
						string[] dataPair = jsonList[i].ToString().Split(delimiter1);
						availableStockList[i] = new StockSummary(dataPair[0], dataPair[1], dataPair[2].Split(delimiter2));
					}
					successCallback?.Invoke(availableStockList);
				},
				errorCallback);
		}

		public StockSummary() {
		}
		
		public StockSummary(string symbol, string stockname, string[] shorts) {
			Stockname = stockname;
			Symbol = symbol;
			Shorts = shorts;
		}

		public override string ToString()
		{
			return "股票名称: " + Stockname + " 股票代码: " + Symbol + " 简写: " + string.Join(", ", Shorts);
		}
		
		public bool Match(string text)
		{
			if (text == null)
				return false;

			// Symbol is compared with the upper-cased text, the name with the text as typed, and
			// the shorts with the lower-cased text. An empty text matches every stock, because
			// IndexOf of an empty string returns 0.
			if (Symbol.IndexOf(text.ToUpper()) >= 0 || Stockname.IndexOf(text) >= 0) {
				return true;
			}
			
			for (int i = 0, length = Shorts.Length; i < length; i++) {
				if (Shorts[i].IndexOf(text.ToLower()) >= 0) {
					return true;
				}
			}

			return false;
		}
	}
}
