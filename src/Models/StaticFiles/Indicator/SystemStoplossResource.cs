/*
 * Holds the built-in take-profit and stop-loss conditions as JSON-like text with single-quoted
 * strings. The text holds one category with _id 1, whose funcs list has three entries with _id
 * 1001 to 1003.
 */
namespace quant.Models.StaticFiles.Indicator
{
    /// <summary>
    /// Each entry's pattern contains a [P0] placeholder that its one integer parameter fills, with
    /// FROM, TO and STEP bounds and a default. The bounds are 1 to 99 with default 5, 1 to 99 with
    /// default 15, and 1 to 1000 with default 30.
    /// </summary>
    static class SystemStoplossResource
    {
        // 系统固有的止盈止损因子
        public static string SystemStoplossString = @"
            [{
	            '_id': 1,
	            'sort': 0,
	            'category': '止盈止损',
	            'cat_name': '止盈止损',
	            'funcs': [{
		            '_id': 1001,
		            'name': '跟踪止损：股价高点回落',
		            'category': '止盈止损',
		            'function_name': '跟踪止损：股价高点回落',
		            'pattern': '跟踪止损：股价高点回落超过[P0]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 99,
				            'STEP': 1,
				            'default': '5',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 1002,
		            'name': '成本止损：相对成本下跌',
		            'category': '止盈止损',
		            'function_name': '成本止损：相对成本下跌',
		            'pattern': '成本止损：相对成本下跌超过[P0]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 99,
				            'STEP': 1,
				            'default': '15',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 1003,
		            'name': '止盈',
		            'category': '止盈止损',
		            'function_name': '止盈',
		            'pattern': '止盈：股价相对成本上涨超过[P0]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 1000,
				            'STEP': 1,
				            'default': '30',
				            'key': 'INT'
			            }
		            }]
	            }]
            }]
        ";
    }
}
