/*
 * Exception raised when a rule function cannot produce its rule JSON. It carries the group and
 * rule indexes and a rule-type label along with the message, and ToString lists all four on one
 * line.
 */
using quant.Models;
using System;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyRuleException : Exception
    {
        /// <summary>
        /// GetRule passes a raw index into the group list, counting frozen groups, and passes the
        /// part's title as ruleType.
        /// </summary>
        private int groupIndex;         // 错误处所在组
        private int ruleIndex;          // 错误处所在规则
        private string ruleType;        // 规则类型

        #region properties
        public int GroupIndex { get { return groupIndex; } }

        public int RuleIndex { get { return ruleIndex; } }

        public string RuleType { get { return ruleType; } }
        #endregion

        public StrategyRuleException(int groupIndex, int ruleIndex, string ruleType, string message) :
            base(message)
        {
            this.groupIndex = groupIndex;
            this.ruleIndex = ruleIndex;
            this.ruleType = ruleType;
        }

        public override string ToString()
        {
            return "group index: " + groupIndex +
                ", rule index: " + ruleIndex +
                ", rule type: " + ruleType +
                ", error message: " + Message;
        }
    }
}
