/*
 * Kinds of change to rules and groups: add, remove and replace, plus freezing or unfreezing a
 * group.
 */
namespace quant.ViewModels.Strategy.Common
{
    /** 
     *  RuleCardViewModel 发生的变化的类型
     */ 
    enum StrategyRuleChangedAction
    {
        RULE_ADD,
        GROUP_ADD,
        RULE_REMOVE,
        GROUP_REMOVE,
        RULE_REPLACE,
        GROUP_REPLACE,
        GROUP_FREEZE,
        GROUP_UNFREEZE
    }
}
