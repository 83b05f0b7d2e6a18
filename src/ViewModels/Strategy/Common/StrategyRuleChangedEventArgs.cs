/*
 * Carries one change to a strategy's rule list as routed event data: the action, the group and
 * rule positions, and an optional payload. ToString turns these into a single readable line.
 */
using System;
using System.Windows;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyRuleChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// These are public fields, not properties. The parameterless constructor leaves Action at
        /// the enum's default value, both indexes at 0 and Data null.
        /// </summary>
        public StrategyRuleChangedAction Action;
        public int GroupIndex;
        public int RuleIndex;
        public Object Data;

        public StrategyRuleChangedEventArgs() : base()
        {

        }

        public StrategyRuleChangedEventArgs(StrategyRuleChangedAction action, int groupIndex, int ruleIndex, object data = null)
           : base()
        {
            Action = action;
            GroupIndex = groupIndex;
            RuleIndex = ruleIndex;
            Data = data;
        }

        /// <summary>
        /// Example: RULE_ADD with group 2 and rule 0 gives "Action: RULE_ADD, GroupIndex: 2,
        /// RuleIndex: 0". An action outside the listed cases prints an empty name, and Data is
        /// never included.
        /// </summary>
        public override string ToString()
        {
            string ac = null;
            switch(Action)
            {
                case StrategyRuleChangedAction.GROUP_ADD:
                    ac = "GROUP_ADD";
                    break;
                case StrategyRuleChangedAction.GROUP_REMOVE:
                    ac = "GROUP_REMOVE";
                    break;
                case StrategyRuleChangedAction.GROUP_REPLACE:
                    ac = "GROUP_REPLACE";
                    break;
                case StrategyRuleChangedAction.RULE_ADD:
                    ac = "RULE_ADD";
                    break;
                case StrategyRuleChangedAction.RULE_REMOVE:
                    ac = "RULE_REMOVE";
                    break;
                case StrategyRuleChangedAction.RULE_REPLACE:
                    ac = "RULE_REPLACE";
                    break;
                case StrategyRuleChangedAction.GROUP_FREEZE:
                    ac = "GROUP_FREEZE";
                    break;
                case StrategyRuleChangedAction.GROUP_UNFREEZE:
                    ac = "GROUP_UNFREEZE";
                    break;
                default:
                    ac = "";
                    break;
            }
            return "Action: " + ac + ", GroupIndex: " + GroupIndex + ", RuleIndex: " + RuleIndex;
        }
    }
}
