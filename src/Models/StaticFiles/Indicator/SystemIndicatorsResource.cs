/*
 * Holds a built-in catalogue of stock-screening indicator definitions as one text literal that
 * other code reads at run time. The text is a JSON-shaped array of nine categories, and each
 * category owns a list of functions under 'funcs'. Each function carries a display 'pattern' whose
 * bracketed tokens such as [P0] match the 'name' of entries in its 'params' list. Each param's
 * inner 'params' object gives either a numeric range (FROM, TO, STEP, default, with key INT or
 * DECIMAL) or a fixed choice list (STRINGS, default, with key STRING). No code here parses, checks
 * or changes the text, so its shape rests entirely on the literal itself.
 */
namespace quant.Models.StaticFiles.Indicator
{
    /// <summary>
    /// A static class cannot be instantiated, so the catalogue is reached only through the type
    /// name. Without an access modifier the class is internal, so only code in the same assembly
    /// can read it.
    /// </summary>
    static class SystemIndicatorsResource {
        /// <summary>
        /// This is a verbatim string, so its quotes are single: a double quote would have to be
        /// written twice inside @"". The literal keeps its leading newline and indentation, which a
        /// JSON reader skips as whitespace. Category 'sort' runs 0 to 8 in array order. Function
        /// '_id' values are neither in order (16 and 17 come before 14 and 15) nor unique, since
        /// 208 appears under two categories. Defaults are quoted strings even for INT and DECIMAL
        /// keys. As an example of a range, FROM 100, TO 500, STEP 50 allows nine values: 100, 150,
        /// and so on up to 500. In the MACD and KDJ X/Y entries, P0 to P2 are listed in 'params'
        /// but do not appear in 'pattern'.
        /// </summary>
        public static string SystemIndicatorsString = @"
            [{
	            '_id': 1,
	            'sort': 0,
	            'category': '均线指标',
	            'cat_name': '均线指标',
	            'funcs': [{
		            '_id': 1,
		            'name': '均线金叉',
		            'category': '均线指标',
		            'function_name': '均线金叉',
		            'pattern': 'MA[P0]上穿MA[P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 2,
		            'name': '均线死叉',
		            'category': '均线指标',
		            'function_name': '均线死叉',
		            'pattern': 'MA[P0]下穿MA[P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 3,
		            'name': '一条均线在另一条均线上方',
		            'category': '均线指标',
		            'function_name': '一条均线在另一条均线上方',
		            'pattern': 'MA[P0]在MA[P1]的上方',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            }]
            },
            {
	            '_id': 2,
	            'sort': 1,
	            'category': '突破指标',
	            'cat_name': '突破指标',
	            'funcs': [{
		            '_id': 4,
		            'name': '收盘价突破新高',
		            'category': '突破指标',
		            'function_name': '收盘价突破新高',
		            'pattern': '收盘价突破[P0]日新高',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 5,
		            'name': '收盘价突破新低',
		            'category': '突破指标',
		            'function_name': '收盘价突破新低',
		            'pattern': '收盘价跌破[P0]日新低',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            }]
            },
            {
	            '_id': 3,
	            'sort': 2,
	            'category': 'MACD指标',
	            'cat_name': 'MACD指标',
	            'funcs': [{
		            '_id': 6,
		            'name': 'MACD金叉',
		            'category': 'MACD指标',
		            'function_name': 'MACD金叉',
		            'pattern': 'MACD金叉',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }]
	            },
	            {
		            '_id': 7,
		            'name': 'MACD死叉',
		            'category': 'MACD指标',
		            'function_name': 'MACD死叉',
		            'pattern': 'MACD死叉',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }]
	            },
	            {
		            '_id': 8,
		            'name': 'MACD: X值上穿Y值',
		            'category': 'MACD指标',
		            'function_name': 'MACD: X值上穿Y值',
		            'pattern': 'MACD: [P3]上穿[P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA'],
				            'default': 'DIFF',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA', '0'],
				            'default': 'DEA',
				            'key': 'STRING'
			            }
		            }]
	            },
	            {
		            '_id': 9,
		            'name': 'MACD: X值下穿Y值',
		            'category': 'MACD指标',
		            'function_name': 'MACD: X值下穿Y值',
		            'pattern': 'MACD: [P3]下穿[P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA'],
				            'default': 'DIFF',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA', '0'],
				            'default': 'DEA',
				            'key': 'STRING'
			            }
		            }]
	            },
	            {
		            '_id': 10,
		            'name': 'MACD: X值 > Y值',
		            'category': 'MACD指标',
		            'function_name': 'MACD: X值 > Y值',
		            'pattern': 'MACD: [P3] > [P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA'],
				            'default': 'DIFF',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA', '0'],
				            'default': 'DEA',
				            'key': 'STRING'
			            }
		            }]
	            },
	            {
		            '_id': 11,
		            'name': 'MACD: X值 < Y值',
		            'category': 'MACD指标',
		            'function_name': 'MACD: X值 < Y值',
		            'pattern': 'MACD: [P3] < [P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '12',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '26',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA'],
				            'default': 'DIFF',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'STRINGS': ['MACD', 'DIFF', 'DEA', '0'],
				            'default': 'DEA',
				            'key': 'STRING'
			            }
		            }]
	            }]
            },
            {
	            '_id': 4,
	            'sort': 3,
	            'category': 'KDJ指标',
	            'cat_name': 'KDJ指标',
	            'funcs': [{
		            '_id': 12,
		            'name': 'KDJ金叉',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ金叉',
		            'pattern': 'KDJ金叉',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }]
	            },
	            {
		            '_id': 13,
		            'name': 'KDJ死叉',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ死叉',
		            'pattern': 'KDJ死叉',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }]
	            },
	            {
		            '_id': 16,
		            'name': 'KDJ: X值上穿Y值',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ: X值上穿Y值',
		            'pattern': 'KDJ: [P3]上穿[P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['K', 'D', 'J'],
				            'default': 'D',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '80',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 17,
		            'name': 'KDJ: X值下穿Y值',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ: X值下穿Y值',
		            'pattern': 'KDJ: [P3]下穿[P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['K', 'D', 'J'],
				            'default': 'D',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '80',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 14,
		            'name': 'KDJ: X值 > Y值',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ: X值 > Y值',
		            'pattern': 'KDJ: [P3] > [P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['K', 'D', 'J'],
				            'default': 'D',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '80',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 15,
		            'name': 'KDJ: X值 < Y值',
		            'category': 'KDJ指标',
		            'function_name': 'KDJ: X值 < Y值',
		            'pattern': 'KDJ: [P3] < [P4]',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '9',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '3',
				            'key': 'INT'
			            }
                    }, {
			            'name': 'P3',
			            'comments': '',
			            'params': {
				            'STRINGS': ['K', 'D', 'J'],
				            'default': 'D',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P4',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '80',
				            'key': 'INT'
			            }
		            }]
	            }]
            },
            {
	            '_id': 5,
	            'sort': 4,
	            'category': '波动指标',
	            'cat_name': '波动指标',
	            'funcs': [{
		            '_id': 18,
		            'name': '股价突破平均波动通道',
		            'category': '波动指标',
		            'function_name': '股价突破平均波动通道',
		            'pattern': '波动: 突破前[P0]日波动的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 100,
				            'TO': 500,
				            'STEP': 50,
				            'default': '200',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 19,
		            'name': '股价跌破平均波动通道',
		            'category': '波动指标',
		            'function_name': '股价跌破平均波动通道',
		            'pattern': '波动: 跌破前[P0]日波动的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 10,
				            'TO': 100,
				            'STEP': 10,
				            'default': '60',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 20,
		            'name': '波动减小',
		            'category': '波动指标',
		            'function_name': '波动减小',
		            'pattern': '波动: 近[P0]日波动 < 前[P1]日波动的[P2]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 10,
				            'TO': 100,
				            'STEP': 10,
				            'default': '60',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 21,
		            'name': '波动加大',
		            'category': '波动指标',
		            'function_name': '波动加大',
		            'pattern': '波动: 近[P0]日波动 > 前[P1]日波动的[P2]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P2',
			            'comments': '',
			            'params': {
				            'FROM': 100,
				            'TO': 500,
				            'STEP': 50,
				            'default': '200',
				            'key': 'INT'
			            }
		            }]
	            }]
            },
            {
	            '_id': 6,
	            'sort': 5,
	            'category': '成交量指标',
	            'cat_name': '成交量指标',
	            'funcs': [{
		            '_id': 101,
		            'name': '成交量突破新高',
		            'category': '成交量指标',
		            'function_name': '成交量突破新高',
		            'pattern': '成交量: 突破前[P0]日高点的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 100,
				            'TO': 300,
				            'STEP': 10,
				            'default': '200',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 102,
		            'name': '成交量跌破新低',
		            'category': '成交量指标',
		            'function_name': '成交量跌破新低',
		            'pattern': '成交量: 跌破前[P0]日低点的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 10,
				            'TO': 100,
				            'STEP': 10,
				            'default': '50',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 103,
		            'name': '成交量放量',
		            'category': '成交量指标',
		            'function_name': '成交量放量',
		            'pattern': '成交量: 突破前[P0]日平均的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 100,
				            'TO': 300,
				            'STEP': 10,
				            'default': '200',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 104,
		            'name': '成交量缩量',
		            'category': '成交量指标',
		            'function_name': '成交量缩量',
		            'pattern': '成交量: 跌破前[P0]日平均的[P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 10,
				            'TO': 100,
				            'STEP': 10,
				            'default': '50',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 208,
		            'name': '换手率',
		            'category': '成交量指标',
		            'function_name': '换手率',
		            'pattern': '换手率 [P0] [P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 0.5,
				            'TO': 50,
				            'STEP': 0.5,
				            'default': '10',
				            'key': 'DECIMAL'
			            }
		            }]
	            }]
            },
            {
	            '_id': 7,
	            'sort': 6,
	            'category': '布林指标',
	            'cat_name': '布林指标',
	            'funcs': [{
		            '_id': 25,
		            'name': '收盘价突破上轨',
		            'category': '布林指标',
		            'function_name': '收盘价突破上轨',
		            'pattern': 'BOLL: 收盘价突破上轨',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '2',
				            'key': 'INT'
			            }
                    }]
	            },
	            {
		            '_id': 26,
		            'name': '收盘价突破下轨',
		            'category': '布林指标',
		            'function_name': '收盘价突破下轨',
		            'pattern': 'BOLL: 收盘价突破下轨',
		            'params': [{
                        'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
                    }, {
                        'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 100,
				            'STEP': 1,
				            'default': '2',
				            'key': 'INT'
			            }
                    }]
	            }]
            },
            {
	            '_id': 8,
	            'sort': 7,
	            'category': 'EMA指标',
	            'cat_name': 'EMA指标',
	            'funcs': [{
		            '_id': 22,
		            'name': 'EMA金叉',
		            'category': 'EMA指标',
		            'function_name': 'EMA金叉',
		            'pattern': 'EMA[P0]上穿EMA[P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 23,
		            'name': 'EMA死叉',
		            'category': 'EMA指标',
		            'function_name': 'EMA死叉',
		            'pattern': 'EMA[P0]下穿EMA[P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 24,
		            'name': '一条EMA在另一条EMA上方',
		            'category': 'EMA指标',
		            'function_name': '一条EMA在另一条EMA上方',
		            'pattern': 'EMA[P0]在EMA[P1]的上方',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '1',
				            'key': 'INT'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 250,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            }]
            },
            {
	            '_id': 9,
	            'sort': 8,
	            'category': '其他指标',
	            'cat_name': '其他指标',
	            'funcs': [{
		            '_id': 201,
		            'name': '市盈率',
		            'category': '其他指标',
		            'function_name': '市盈率',
		            'pattern': '市盈率 [P0] [P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 500,
				            'STEP': 1,
				            'default': '50',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 202,
		            'name': '总市值',
		            'category': '其他指标',
		            'function_name': '总市值',
		            'pattern': '总市值 [P0] [P1]亿',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 10,
				            'TO': 10000,
				            'STEP': 1,
				            'default': '50',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 203,
		            'name': '流通市值',
		            'category': '其他指标',
		            'function_name': '流通市值',
		            'pattern': '流通市值 [P0] [P1]亿',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 1,
				            'TO': 10000,
				            'STEP': 1,
				            'default': '20',
				            'key': 'INT'
			            }
		            }]
	            },
	            {
		            '_id': 204,
		            'name': '总股本',
		            'category': '其他指标',
		            'function_name': '总股本',
		            'pattern': '总股本 [P0] [P1]亿',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 0.1,
				            'TO': 1000,
				            'STEP': 0.1,
				            'default': '0.5',
				            'key': 'DECIMAL'
			            }
		            }]
	            },
	            {
		            '_id': 205,
		            'name': '流通股本',
		            'category': '其他指标',
		            'function_name': '流通股本',
		            'pattern': '流通股本 [P0] [P1]亿',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 0.1,
				            'TO': 1000,
				            'STEP': 0.1,
				            'default': '0.2',
				            'key': 'DECIMAL'
			            }
		            }]
	            },
	            {
		            '_id': 206,
		            'name': '股票价格',
		            'category': '其他指标',
		            'function_name': '股票价格',
		            'pattern': '股票价格 [P0] [P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 2,
				            'TO': 200,
				            'STEP': 0.1,
				            'default': '10',
				            'key': 'DECIMAL'
			            }
		            }]
	            },
	            {
		            '_id': 207,
		            'name': '市净率',
		            'category': '其他指标',
		            'function_name': '市净率',
		            'pattern': '市净率 [P0] [P1]',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 0.2,
				            'TO': 50,
				            'STEP': 0.2,
				            'default': '2',
				            'key': 'DECIMAL'
			            }
		            }]
	            },
	            {
		            '_id': 208,
		            'name': '换手率',
		            'category': '其他指标',
		            'function_name': '换手率',
		            'pattern': '换手率 [P0] [P1]%',
		            'params': [{
			            'name': 'P0',
			            'comments': '',
			            'params': {
				            'STRINGS': ['<', '>'],
				            'default': '<',
				            'key': 'STRING'
			            }
		            },
		            {
			            'name': 'P1',
			            'comments': '',
			            'params': {
				            'FROM': 0.5,
				            'TO': 50,
				            'STEP': 0.5,
				            'default': '10',
				            'key': 'DECIMAL'
			            }
		            }]
	            }]
            }]
        ";
    }
}
