/*
 * Builds the editing view model for a signal-type strategy from six sections: name, candidate
 * restrictions, buy rules, sell rules, stoploss rules and position sizing. Each section is a
 * summary view model paired with a body part view model. Handlers on the parts write name,
 * restriction, sort, limit and position edits straight into the shared SignalStrategyData and
 * rewrite the matching summary rows. Buy, sell and stoploss rules are instead pulled out of the
 * parts by GenerateStrategy whenever GetRule runs. Rule sections that already hold rules load
 * their indicator functions asynchronously, and admins get a JSON code editor for each rule
 * section.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Strategy.Common;
using quant.ViewModels.Strategy.Signal;
using quant.Views.Strategy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    /// <summary>
    /// Overrides GetRule, GenerateStrategy, OnRecieveMessageByKey and SetNameAndDescription from
    /// StrategyViewModelBase; everything else is wiring between the section view models and the
    /// strategy.
    /// </summary>
    class StrategySignalTypeViewModel : StrategyViewModelBase
    {
        /// <summary>
        /// Used as the owner of the code-edit dialogs and cast to StrategyCreateWindowModel to
        /// reach PromptVM, so an admin code-edit command throws InvalidCastException if the parent
        /// is any other type.
        /// </summary>
        private ViewModelBase parentVM;
        /// <summary>
        /// Set through an `as` cast, so it is null when the constructor gets a StrategyData that is
        /// not a SignalStrategyData; the constructor's later uses of this.strategy would then
        /// throw.
        /// </summary>
        private SignalStrategyData strategy;

        /// <summary>
        /// Index-aligned with strategyPartViewModelArray: entry i of both lists belongs to the same
        /// section, in the order the constructor adds them (name, restrict, buy, sell, stoploss,
        /// position).
        /// </summary>
        private List<StrategyRuleSummaryPartViewModel> strategySummaryPartViewModelArray;
        /// <summary>
        /// SummaryClickCmd and OnRecieveMessageByKey pair this list with the summary list by index,
        /// so sections must always be added to both lists together.
        /// </summary>
        private List<StrategyRulePartViewModel> strategyPartViewModelArray;

        public ViewModelBase ParentVM { get { return this.parentVM; } }

        public List<StrategyRuleSummaryPartViewModel> StrategySummaryPartViewModelArray
        {
            get
            {
                return strategySummaryPartViewModelArray;
            }
            set
            {
                strategySummaryPartViewModelArray = value;
                // Raised only when the whole list is replaced; the constructor adds to the backing
                // fields, so those additions raise nothing.
                NotifyPropertyChanged("StrategySummaryPartViewModelArray");
            }
        }

        public List<StrategyRulePartViewModel> StrategyPartViewModelArray
        {
            get
            {
                return strategyPartViewModelArray;
            }

            set
            {
                strategyPartViewModelArray = value;
                NotifyPropertyChanged("StrategyPartViewModelArray");
            }
        }

        /// <summary>
        /// Each section keeps its body and summary view models in fields because the handlers and
        /// code-edit commands reach back to them long after construction.
        /// </summary>
        private StrategyNamePartViewModel namePartViewModel;
        private StrategyRuleSummaryPartViewModel nameSummaryPartViewModel;
        private StrategyRestrictPartViewModel restrictPartViewModel;
        private StrategyRuleSummaryPartViewModel restrictSummaryPartViewModel;
        private StrategyBuyPartViewModel buyPartViewModel;
        private StrategyRuleSummaryPartViewModel buySummaryPartViewModel;
        private StrategySellPartViewModel sellPartViewModel;
        private StrategyRuleSummaryPartViewModel sellSummaryPartViewModel;
        private StrategyStoplossPartViewModel stoplossPartViewModel;
        private StrategyRuleSummaryPartViewModel stoplossSummaryPartViewModel;
        private StrategyPositionPartViewModel positionPartViewModel;
        private StrategyRuleSummaryPartViewModel positionSummaryPartViewModel;

        /// <summary>
        /// Builds every section in a fixed order, subscribes to each part's change events and
        /// queues the async loads of stored rules; the name, restrict and position summaries read
        /// the parameter, while the buy section reads this.strategy for SortRule and Limit.
        /// </summary>
        public StrategySignalTypeViewModel(StrategyData strategy, ViewModelBase parentVM)
        {
            this.parentVM = parentVM;
            this.strategy = strategy as SignalStrategyData;
            strategySummaryPartViewModelArray = new List<StrategyRuleSummaryPartViewModel>();
            strategyPartViewModelArray = new List<StrategyRulePartViewModel>();

            /*策略信息*/
            this.nameSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
                new StrategyRuleSummaryTitle("策略信息", null, null, null),
                new ObservableCollection<StrategyRuleSummaryPartItem>()
                {
                     new StrategyRuleSummaryPartItem("名称","#333333", string.IsNullOrEmpty(strategy.StrategyName)?"暂无命名":strategy.StrategyName, string.IsNullOrEmpty(strategy.StrategyName)?"#999999":"#333333"),
                     new StrategyRuleSummaryPartItem("描述","#333333",string.IsNullOrEmpty(strategy.StrategyDescription)?"暂无描述":strategy.StrategyDescription, string.IsNullOrEmpty(strategy.StrategyDescription)?"#999999":"#333333"),
                }
                );

            // The name part starts with the strategy's current name and description; its
            // PropertyChangedByKey events keep the strategy and the two summary rows in step.
            this.namePartViewModel = CreateStrategyNamePartViewModel(strategy);
            this.namePartViewModel.PropertyChangedByKey += this.OnStrategyNamePartViewModelPropertyChanged;

            /*
             * 初始化默认展开
             */
            nameSummaryPartViewModel.IsActive = true;
            // Only the name section starts active; SummaryClickCmd later moves the active state to
            // whichever section is clicked.
            namePartViewModel.IsActive = true;

            // Added to both lists at the same position so the summary and body of the name section
            // share index 0.
            this.strategySummaryPartViewModelArray.Add(nameSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(namePartViewModel);

            /*策略约定*/
            this.restrictSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
                new StrategyRuleSummaryTitle("策略约定", null, null, null),
                new ObservableCollection<StrategyRuleSummaryPartItem>()
                {
                     new StrategyRuleSummaryPartItem(null,  "TRANSPARENT", strategy.CandidatesRule.GetBoardString(0), "#333333"),
                     new StrategyRuleSummaryPartItem("并且", "ORANGE", strategy.CandidatesRule.GetSTString(0), "#333333"),
                     new StrategyRuleSummaryPartItem("并且", "ORANGE", strategy.CandidatesRule.GetBuyRestrictString(0), "#333333"),
                     new StrategyRuleSummaryPartItem("并且", "ORANGE", strategy.CandidatesRule.GetSellRestrictString(0), "#333333"),
                }
                );

            // The four restriction summary rows are addressed by index in
            // OnStrategyRestrictPartViewModelPropertyChanged: 0 board, 1 ST type, 2 buy
            // restriction, 3 sell restriction.
            this.restrictPartViewModel = CreateStrategyRestrictPartViewModel(strategy);
            this.restrictPartViewModel.PropertyChangedByKey += this.OnStrategyRestrictPartViewModelPropertyChanged;

            this.strategySummaryPartViewModelArray.Add(restrictSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(restrictPartViewModel);

            /*买入规则*/
            this.buySummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
                new StrategyRuleSummaryTitle("买入规则", null, User.GetInstance().IsAdmin ? "Code" : null, User.GetInstance().IsAdmin ? new RelayCommand(() => {
                    // Built only for admins, who get a "Code" title action; for everyone else the
                    // title has no command at all.
                    PromptViewModel prompt = ((StrategyCreateWindowModel)this.parentVM).PromptVM;
                    // While the async load is still running the part has no functions yet, so
                    // editing is refused instead of showing incomplete rules.
                    if (this.buySummaryPartViewModel.IsLoading)
                    {
                        prompt.ShowFail("");
                        return;
                    }
                    // Syncs the strategy from the parts first, so the editor shows the rules as
                    // currently edited rather than the last stored copy.
                    this.GetRule();
                    // The callback passed to the dialog validates and applies the edited JSON and
                    // reports success or a message through the returned promise.
                    StrategyRuleCodeEditDialogModel dialogVM = new StrategyRuleCodeEditDialogModel(prompt, "编辑买入规则", StrategyData.GetJSONByIndicatorArrays(this.strategy.BuyRules).ToString(), ruleText =>
                    {
                        return new Promise<object, string>((resolve, reject) =>
                        {
                            try
                            {
                                // The top level and every group are cast to JArray, so text that
                                // parses but is not an array of arrays throws InvalidCastException
                                // and ends in the same syntax-error rejection as a parse failure.
                                JToken buyRuleToken = JToken.Parse(ruleText);
                                foreach (JToken ruleOptGroup in (JArray)buyRuleToken)
                                {
                                    foreach (JToken ruleOpt in (JArray)ruleOptGroup)
                                    {
                                        // Ids 1001, 1002 and 1003 are the only ids the stoploss
                                        // editor accepts, so the buy editor rejects any text that
                                        // contains one; the return leaves the whole executor, so
                                        // nothing is applied.
                                        int ruleid = JSONHelper.GetDataByName<int>(ruleOpt, "ruleid", JTokenType.None);
                                        //非法ruleid
                                        if (ruleid == 1001 || ruleid == 1002 || ruleid == 1003)
                                        {
                                            reject("当前代码包含止盈止损规则（id不能为1001, 1002, 1003）。");
                                            return;
                                        }
                                    }
                                }
                                // Converts the JSON into indicator data, then resolves the
                                // indicator functions asynchronously; only on success are the
                                // part, the summary and the strategy updated.
                                StrategyData.GetIndicatorFunctionArrays(StrategyData.GetIndicatorArraysByJSON(buyRuleToken)).Then(funcArrays =>
                                {
                                    this.buyPartViewModel.SetFunctionArrays(funcArrays);
                                    // Replacing the summary array drops the trailing
                                    // sort-and-limit row, which is why it is appended again on the
                                    // next line.
                                    this.buySummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funcArrays);
                                    this.buySummaryPartViewModel.RuleSummaryArray.Add(new StrategyRuleSummaryPartItem("最后", "#999999", "满足以上条件的股票，按照" + this.strategy.SortRule.GetSortTypeName() + "，" + this.strategy.SortRule.GetIsAscendingName() + "排序，选出排名前" + this.strategy.Limit + "名的股票", "#333333"));
                                    // Copies the newly applied functions from the parts back into
                                    // the strategy's rule lists.
                                    this.GetRule();
                                    resolve(funcArrays);
                                }, error =>
                                {
                                    reject(error);
                                });
                            }
                            catch
                            {
                                // Covers only the synchronous part: parse errors, the JArray casts
                                // and the id scan.
                                reject("规则代码语法错误");
                            }
                        });
                    });
                    // The dialog is shown with the parent view model as owner.
                    new DialogService().ShowDialog<StrategyRuleCodeEditDialog>(this.parentVM, dialogVM);
                }) : null),

                new ObservableCollection<StrategyRuleSummaryPartItem>()
                    {
                        new StrategyRuleSummaryPartItem("最后", "#999999", "满足以上条件的股票，按照" + this.strategy.SortRule.GetSortTypeName() + "，" + this.strategy.SortRule.GetIsAscendingName() + "排序，选出排名前" + this.strategy.Limit + "名的股票", "#333333")
                    }
                );

            // Created with empty groups; the functions arrive later through SetFunctionArrays from
            // the async load or the code editor.
            this.buyPartViewModel = CreateStrategyBuyPartViewModel(this.strategy);
            // OnRuleChanged carries group and rule edits to the summary rows through the common
            // handler.
            this.buyPartViewModel.OnRuleChanged += this.OnStrategyBuyPartViewModelRuleChanged;
            // The same method name is overloaded: this subscription takes key/value changes for
            // sort and selection count.
            this.buyPartViewModel.PropertyChangedByKey += this.OnStrategyBuyPartViewModelRuleChanged;

            this.strategySummaryPartViewModelArray.Add(this.buySummaryPartViewModel);
            this.strategyPartViewModelArray.Add(this.buyPartViewModel);

            // With no stored buy rules there is nothing to resolve, so no load is queued.
            if (this.strategy.BuyRules.Count > 0)
            {
                // The load runs through TimerHelper.SetTimeout rather than inline, so IsLoading is
                // set only when the callback fires.
                TimerHelper.SetTimeout(() =>
                {
                    this.buySummaryPartViewModel.IsLoading = true;
                    StrategyData.GetIndicatorFunctionArrays(this.strategy.BuyRules).Then(funArrays =>
                    {
                        // The resolved functions fill the part first, then the summary is rebuilt
                        // from the same arrays so rows match groups one to one.
                        this.buyPartViewModel.SetFunctionArrays(funArrays);
                        this.buySummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funArrays);
                        this.buySummaryPartViewModel.RuleSummaryArray.Add(new StrategyRuleSummaryPartItem("最后", "#999999", "满足以上条件的股票，按照" + this.strategy.SortRule.GetSortTypeName() + "，" + this.strategy.SortRule.GetIsAscendingName() + "排序，选出排名前" + this.strategy.Limit + "名的股票", "#333333"));
                        // IsSuccessful gates SummaryClickCmd, so this section can only be opened
                        // once the load has succeeded.
                        this.buySummaryPartViewModel.IsSuccessful = true;

                    }, error =>
                    {
                        // On failure the summary keeps its initial tail-only rows and IsSuccessful
                        // is never set, so clicks on this section are ignored.
                        this.buySummaryPartViewModel.IsFailed = true;
                    });
                }, 10, false);
            }

            /*卖出规则*/
            this.sellSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
                new StrategyRuleSummaryTitle("卖出规则", null, User.GetInstance().IsAdmin ? "Code" : null, User.GetInstance().IsAdmin ? new RelayCommand(() => {
                    // Same flow as the buy editor, including the ban on ids 1001 to 1003, but the
                    // sell summary has no trailing sort-and-limit row to restore.
                    PromptViewModel prompt = ((StrategyCreateWindowModel)this.parentVM).PromptVM;
                    if (this.sellSummaryPartViewModel.IsLoading)
                    {
                        prompt.ShowFail("");
                        return;
                    }
                    this.GetRule();
                    StrategyRuleCodeEditDialogModel dialogVM = new StrategyRuleCodeEditDialogModel(prompt, "编辑卖出规则", StrategyData.GetJSONByIndicatorArrays(this.strategy.SellRules).ToString(), ruleText =>
                    {
                        return new Promise<object, string>((resolve, reject) =>
                        {
                            try
                            {
                                JToken sellRuleToken = JToken.Parse(ruleText);
                                foreach (JToken ruleOptGroup in (JArray)sellRuleToken)
                                {
                                    foreach (JToken ruleOpt in (JArray)ruleOptGroup)
                                    {
                                        int ruleid = JSONHelper.GetDataByName<int>(ruleOpt, "ruleid", JTokenType.None);
                                        //非法ruleid
                                        if (ruleid == 1001 || ruleid == 1002 || ruleid == 1003)
                                        {
                                            reject("当前代码包含止盈止损规则（id不能为1001, 1002, 1003）。");
                                            return;
                                        }
                                    }
                                }
                                StrategyData.GetIndicatorFunctionArrays(StrategyData.GetIndicatorArraysByJSON(sellRuleToken)).Then(funcArrays =>
                                {
                                    this.sellPartViewModel.SetFunctionArrays(funcArrays);
                                    // The rebuilt rows replace the sell summary outright, since
                                    // the sell section has no trailing row.
                                    this.sellSummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funcArrays);
                                    this.GetRule();
                                    resolve(funcArrays);
                                }, error =>
                                {
                                    reject(error);
                                });
                            }
                            catch
                            {
                                reject("规则代码语法错误");
                            }
                        });
                    });
                    new DialogService().ShowDialog<StrategyRuleCodeEditDialog>(this.parentVM, dialogVM);
                }) : null),
                
                 new ObservableCollection<StrategyRuleSummaryPartItem>()
                );

            // Created with empty groups, like the buy part.
            this.sellPartViewModel = CreateStrategySellPartViewModel(strategy);
            this.sellPartViewModel.OnRuleChanged += this.OnStrategySellPartViewModelRuleChanged;

            this.strategySummaryPartViewModelArray.Add(this.sellSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(this.sellPartViewModel);

            // Loads stored sell rules the same way as the buy section, without appending a
            // trailing row.
            if (this.strategy.SellRules.Count > 0)
            {
                TimerHelper.SetTimeout(() =>
                {
                    this.sellSummaryPartViewModel.IsLoading = true;
                    StrategyData.GetIndicatorFunctionArrays(this.strategy.SellRules).Then(funArrays =>
                    {
                        this.sellPartViewModel.SetFunctionArrays(funArrays);
                        this.sellSummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funArrays);
                        this.sellSummaryPartViewModel.IsSuccessful = true;

                    }, error =>
                    {
                        this.sellSummaryPartViewModel.IsFailed = true;
                    });
                }, 10, false);
            }

            /*止盈止损*/
            this.stoplossSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
                new StrategyRuleSummaryTitle("止盈止损", null, User.GetInstance().IsAdmin ? "Code" : null, User.GetInstance().IsAdmin ? new RelayCommand(() => {
                    // The stoploss editor inverts the buy and sell check: every rule must use one
                    // of ids 1001, 1002 or 1003.
                    PromptViewModel prompt = ((StrategyCreateWindowModel)this.parentVM).PromptVM;
                    if (this.stoplossSummaryPartViewModel.IsLoading)
                    {
                        prompt.ShowFail("");
                        return;
                    }
                    this.GetRule();
                    StrategyRuleCodeEditDialogModel dialogVM = new StrategyRuleCodeEditDialogModel(prompt, "编辑止盈止损规则", StrategyData.GetJSONByIndicatorArrays(this.strategy.StoplossRules).ToString(), ruleText =>
                    {
                        return new Promise<object, string>((resolve, reject) =>
                        {
                            try
                            {
                                JToken stoplossRuleToken = JToken.Parse(ruleText);
                                foreach (JToken ruleOptGroup in (JArray)stoplossRuleToken)
                                {
                                    foreach (JToken ruleOpt in (JArray)ruleOptGroup)
                                    {
                                        int ruleid = JSONHelper.GetDataByName<int>(ruleOpt, "ruleid", JTokenType.None);
                                        //非止盈止损规则ruleid
                                        if (ruleid != 1001 && ruleid != 1002 && ruleid != 1003)
                                        {
                                            reject("当前代码包含非止盈止损规则（id只能为1001, 1002, 1003）。");
                                            return;
                                        }
                                    }
                                }
                                StrategyData.GetIndicatorFunctionArrays(StrategyData.GetIndicatorArraysByJSON(stoplossRuleToken)).Then(funcArrays =>
                                {
                                    this.stoplossPartViewModel.SetFunctionArrays(funcArrays);
                                    // The stoploss summary has no trailing row, so the rebuilt
                                    // rows replace it outright.
                                    this.stoplossSummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funcArrays);
                                    this.GetRule();
                                    resolve(funcArrays);
                                }, error =>
                                {
                                    reject(error);
                                });
                            }
                            catch
                            {
                                reject("规则代码语法错误");
                            }
                        });
                    });
                    new DialogService().ShowDialog<StrategyRuleCodeEditDialog>(this.parentVM, dialogVM);
                }) : null),

                new ObservableCollection<StrategyRuleSummaryPartItem>()
                );

            // Created with empty groups; stored stoploss rules are loaded below just like buy and
            // sell rules.
            this.stoplossPartViewModel = CreateStrategyStoplossPartViewModel(strategy);
            this.stoplossPartViewModel.OnRuleChanged += this.OnStrategyStoplossPartViewModelRuleChanged;

            this.strategySummaryPartViewModelArray.Add(this.stoplossSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(this.stoplossPartViewModel);

            // Queues the load only when stored stoploss rules exist.
            if (this.strategy.StoplossRules.Count > 0)
            {
                TimerHelper.SetTimeout(() =>
                {
                    this.stoplossSummaryPartViewModel.IsLoading = true;
                    StrategyData.GetIndicatorFunctionArrays(this.strategy.StoplossRules).Then(funArrays =>
                    {
                        this.stoplossPartViewModel.SetFunctionArrays(funArrays);
                        this.stoplossSummaryPartViewModel.RuleSummaryArray = this.GetRuleGroupsSummaryItems(funArrays);
                        this.stoplossSummaryPartViewModel.IsSuccessful = true;

                    }, error =>
                    {
                        this.stoplossSummaryPartViewModel.IsFailed = true;
                    });
                }, 10, false);
            }

            /*仓位管理*/
            this.positionSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(false,
               new StrategyRuleSummaryTitle("仓位管理", null, null, null),
               new ObservableCollection<StrategyRuleSummaryPartItem>()
               {
                     new StrategyRuleSummaryPartItem(null, "TRANSPARENT", "按照资金额度，等分" + strategy.PositionRule.Args[0] + "仓位，每只股票买入一个仓位", "#333333"),
               }
               );

            // Position changes arrive as the "Positions" key and update both Args[0] and this row.
            this.positionPartViewModel = CreateStrategyPositionPartViewModel(strategy);
            this.positionPartViewModel.PropertyChangedByKey += this.OnStrategyPositionPartViewModelPropertyChanged;

            this.strategySummaryPartViewModelArray.Add(positionSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(positionPartViewModel);
        }

        /// <summary>
        /// Copies name and description into a fresh part; changes then flow back through
        /// PropertyChangedByKey.
        /// </summary>
        private StrategyNamePartViewModel CreateStrategyNamePartViewModel(StrategyData strategy)
        {
            return new StrategyNamePartViewModel()
            {
                Name = strategy.StrategyName,
                Description = strategy.StrategyDescription,
            };
        }

        /// <summary>
        /// Rows 0 and 1 of the name summary are the name and description rows from the constructor;
        /// an empty or null value shows the placeholder in grey #999999, otherwise the text in
        /// #333333.
        /// </summary>
        private void OnStrategyNamePartViewModelPropertyChanged(string key, object value)
        {
            // A value that is not a string becomes null here and is treated like an empty entry.
            string curText = value as string;
            switch (key)
            {
                case "Name":
                    this.strategy.StrategyName = curText;/*命名后该值立即改变*/
                    this.nameSummaryPartViewModel.RuleSummaryArray[0].RightText = string.IsNullOrEmpty(curText) ? "暂无命名" : curText;
                    this.nameSummaryPartViewModel.RuleSummaryArray[0].RightTextColor = string.IsNullOrEmpty(curText) ? "#999999" : "#333333";
                    break;
                case "Description":
                    this.nameSummaryPartViewModel.RuleSummaryArray[1].RightText = string.IsNullOrEmpty(curText) ? "暂无描述" : curText;
                    this.nameSummaryPartViewModel.RuleSummaryArray[1].RightTextColor = string.IsNullOrEmpty(curText) ? "#999999" : "#333333";
                    this.strategy.StrategyDescription = curText;
                    break;
            }
        }

        /// <summary>
        /// Each checkbox is on when its code appears in the strategy's Board or ST collection, and
        /// NewShares packs period and count as "period_count".
        /// </summary>
        private StrategyRestrictPartViewModel CreateStrategyRestrictPartViewModel(StrategyData strategy)
        {
            StrategyRestrictPartViewModel strategyRestrictPartViewModel = new StrategyRestrictPartViewModel()
            {
                IsSH = strategy.CandidatesRule.Board.IndexOf("SH") > -1,
                IsSZ = strategy.CandidatesRule.Board.IndexOf("SZ") > -1,
                IsCYB = strategy.CandidatesRule.Board.IndexOf("CYB") > -1,
                IsZXB = strategy.CandidatesRule.Board.IndexOf("ZXB") > -1,
                IsBuyST = strategy.CandidatesRule.ST.IndexOf("ST") > -1,
                IsBuyStarST = strategy.CandidatesRule.ST.IndexOf("*ST") > -1,
                IsBuyNormal = strategy.CandidatesRule.ST.IndexOf("NORMAL") > -1,
                IsNotBuyLimitUp = strategy.CandidatesRule.IgnoreUpLimit,
                IsNotBuyLimitDown = strategy.CandidatesRule.IgnoreDownLimit,
                IsNotSellLimitDown = strategy.CandidatesRule.HoldDownLimit,
                IsNotSellLimitUp = strategy.CandidatesRule.HoldUpLimit,
                IsNotBuyNew = strategy.CandidatesRule.IgnoreNewShares,
                NewShares = strategy.CandidatesRule.AfterIPOPeroid + "_" + strategy.CandidatesRule.AfterIPOCount
            };
            // StartRecord runs only after every initializer has copied the strategy's values.
            strategyRestrictPartViewModel.StartRecord();
            return strategyRestrictPartViewModel;
        }

        /// <summary>
        /// Maps each restriction checkbox key to a CandidatesRule update and refreshes the summary
        /// row it belongs to.
        /// </summary>
        private void OnStrategyRestrictPartViewModelPropertyChanged(string key, object value)
        {
            int errCode = 0;
            string boardName;
            string stName;
            switch (key)
            {
                case "IsSH":
                case "IsSZ":
                case "IsCYB":
                case "IsZXB":
                    // The board code is the key minus its "Is" prefix: "IsSH" gives "SH" and
                    // "IsCYB" gives "CYB".
                    boardName = key.Substring(2);
                    // A non-zero code from add or remove shows the at-least-one-board error; row 0
                    // is refreshed either way.
                    errCode = (bool)value ? this.strategy.CandidatesRule.AddBoardByName(boardName) : this.strategy.CandidatesRule.RemoveBoardByName(boardName);
                    this.restrictPartViewModel.BoardError =  errCode == 0 ? null : "请选择至少一个板块";
                    this.restrictSummaryPartViewModel.RuleSummaryArray[0].RightText = this.strategy.CandidatesRule.GetBoardString(0);
                    break;
                case "IsBuyST":
                case "IsBuyStarST":
                case "IsBuyNormal":
                    // Examples: "IsBuyST" gives "ST", "IsBuyStarST" gives "StarST", then "*ST",
                    // and "IsBuyNormal" gives "Normal", then "NORMAL", matching the codes read in
                    // CreateStrategyRestrictPartViewModel.
                    stName = key.Substring(5).Replace("Star", "*").ToUpper();
                    errCode = (bool)value ? this.strategy.CandidatesRule.AddSTByName(stName) : this.strategy.CandidatesRule.RemoveSTByName(stName);
                    // A non-zero code from the ST add or remove shows the at-least-one-type error,
                    // and row 1 is refreshed either way.
                    this.restrictPartViewModel.STError = errCode == 0 ? null : "请选择至少一种股票类型";
                    this.restrictSummaryPartViewModel.RuleSummaryArray[1].RightText = this.strategy.CandidatesRule.GetSTString(0);
                    break;
                case "IsNotBuyLimitUp":
                    break;
                case "IsNotBuyLimitDown":
                    // Row 2 is the buy-restriction row, shared by IgnoreDownLimit, IgnoreNewShares
                    // and the NewShares period and count.
                    this.strategy.CandidatesRule.IgnoreDownLimit = (bool)value;
                    this.restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = this.strategy.CandidatesRule.GetBuyRestrictString(0);
                    break;
                case "IsNotSellLimitDown":
                    break;
                case "IsNotSellLimitUp":
                    // Row 3 is the sell-restriction row built from GetSellRestrictString.
                    this.strategy.CandidatesRule.HoldUpLimit = (bool)value;
                    this.restrictSummaryPartViewModel.RuleSummaryArray[3].RightText = this.strategy.CandidatesRule.GetSellRestrictString(0);
                    break;
                case "IsNotBuyNew":
                    this.strategy.CandidatesRule.IgnoreNewShares = (bool)value;
                    this.restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = this.strategy.CandidatesRule.GetBuyRestrictString(0);
                    break;
                case "NewShares":
                    // Expects the "period_count" form built in
                    // CreateStrategyRestrictPartViewModel; an empty or non-string value leaves the
                    // rule unchanged.
                    string newSharesString = value as string;
                    if (!string.IsNullOrEmpty(newSharesString))
                    {
                        string[] newData = newSharesString.Split('_');
                        this.strategy.CandidatesRule.AfterIPOPeroid = newData[0];
                        // The text after the underscore is parsed as the count, so a period of P
                        // with count 20 arrives as "P_20".
                        this.strategy.CandidatesRule.AfterIPOCount = NumberHelper.ParseInt(newData[1]);
                        this.restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = this.strategy.CandidatesRule.GetBuyRestrictString(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes SignalStrategyData because the initial sort type, sort order and selection limit
        /// live there.
        /// </summary>
        private StrategyBuyPartViewModel CreateStrategyBuyPartViewModel(SignalStrategyData strategy)
        {
            return new StrategyBuyPartViewModel(new ObservableCollection<ObservableCollection<IndicatorFunction>> { }, strategy.IsLimited, strategy.SortRule.SortType, strategy.SortRule.IsAscending, strategy.Limit);
        }

        /// <summary>
        /// Routes buy group and rule edits to the shared handler with the buy summary and the buy
        /// part's groups view model.
        /// </summary>
        private void OnStrategyBuyPartViewModelRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            this.OnStrategyPartViewModelRuleChanged(this.buySummaryPartViewModel, this.buyPartViewModel.BuyIndicatorGroupsVM, e);
        }

        /// <summary>
        /// "SortTypeName" and "SortRule" both re-read the whole sort setting; any other key changes
        /// nothing in the strategy but still rewrites the trailing row.
        /// </summary>
        private void OnStrategyBuyPartViewModelRuleChanged(string key, object value)
        {
            switch (key)
            {
                case "SortTypeName":
                case "SortRule":
                    this.strategy.SortRule = this.buyPartViewModel.GetSortData();
                    break;
                case "SelectionCount":
                    this.strategy.Limit = this.buyPartViewModel.GetSelectionCount();
                    break;
            }
            // Rewrites the last summary row, which must be the sort-and-limit tail row; group rows
            // are always inserted before it.
            this.buySummaryPartViewModel.RuleSummaryArray[this.buySummaryPartViewModel.RuleSummaryArray.Count - 1].RightText = "满足以上条件的股票，按照" + this.strategy.SortRule.GetSortTypeName() + "，" + this.strategy.SortRule.GetIsAscendingName() + "排序，选出排名前" + this.strategy.Limit + "名的股票";
        }

        /// <summary>
        /// Created with empty groups; stored sell rules are filled in by the async load.
        /// </summary>
        private StrategySellPartViewModel CreateStrategySellPartViewModel(StrategyData strategy)
        {
            return new StrategySellPartViewModel(new ObservableCollection<ObservableCollection<IndicatorFunction>> { }, strategy.IsLimited);
        }

        private void OnStrategySellPartViewModelRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            // Sell rule edits share the common handler; the sell summary has no trailing row to
            // keep last.
            this.OnStrategyPartViewModelRuleChanged(this.sellSummaryPartViewModel, this.sellPartViewModel.SellIndicatorGroupsVM, e);
        }

        /// <summary>
        /// Created with empty groups; stored stoploss rules are filled in by the async load.
        /// </summary>
        private StrategyStoplossPartViewModel CreateStrategyStoplossPartViewModel(StrategyData strategy)
        {
            return new StrategyStoplossPartViewModel(new ObservableCollection<ObservableCollection<IndicatorFunction>> { }, strategy.IsLimited);
        }

        private void OnStrategyStoplossPartViewModelRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            // Stoploss rule edits share the common handler with the stoploss groups view model.
            this.OnStrategyPartViewModelRuleChanged(this.stoplossSummaryPartViewModel, this.stoplossPartViewModel.StoplossIndicatorGroupsVM, e);
        }

        private StrategyPositionPartViewModel CreateStrategyPositionPartViewModel(StrategyData strategy)
        {
            // Args[0] holds the number of equal positions and is cast to int for the part.
            return new StrategyPositionPartViewModel((int)strategy.PositionRule.Args[0]);
        }

        private void OnStrategyPositionPartViewModelPropertyChanged(String key, object value)
        {
            // Only the "Positions" key is handled; the value is unboxed as int both for the
            // strategy and for the summary text.
            if (key.Equals("Positions"))
            {
                this.strategy.PositionRule.Args[0] = (int)value;
                this.positionSummaryPartViewModel.RuleSummaryArray[0].RightText = "按照资金额度，等分" + (int)value + "仓位，每只股票买入一个仓位";
            }
        }

        ///Common
        private void OnStrategyPartViewModelRuleChanged(StrategyRuleSummaryPartViewModel ruleSummaryVM, StrategyIndicatorGroupsPartViewModel ruleVM, StrategyRuleChangedEventArgs e)
        {
            // The event's group index is translated by the groups view model, and the result is
            // used as the row index in the summary list.
            int index = ruleVM.TranslateToEnabledGroupIndex(e.GroupIndex);
            switch (e.Action)
            {
                case StrategyRuleChangedAction.GROUP_ADD:
                case StrategyRuleChangedAction.GROUP_UNFREEZE:
                    // A new or unfrozen group first gets an empty placeholder row, which is filled
                    // with its rules only if the group already holds functions.
                    ruleSummaryVM.RuleSummaryArray.Insert(index, new StrategyRuleSummaryPartItem("或者", "GREEN", "（空）", "#999999"));
                    StrategyIndicatorGroupPartViewModel vm = e.Data as StrategyIndicatorGroupPartViewModel;
                    if (vm != null && vm.Funcs != null && vm.Funcs.Count > 0)
                    {
                        ruleSummaryVM.RuleSummaryArray[index].RightText = GetRuleGroupSummaryText(ruleVM.GetFunctionArrayAt(index));
                    }
                    break;
                case StrategyRuleChangedAction.GROUP_REMOVE:
                case StrategyRuleChangedAction.GROUP_FREEZE:
                    // A removed or frozen group loses its summary row, and the rows after it shift
                    // up by one.
                    ruleSummaryVM.RuleSummaryArray.RemoveAt(index);
                    break;
                case StrategyRuleChangedAction.RULE_ADD:
                case StrategyRuleChangedAction.RULE_REMOVE:
                case StrategyRuleChangedAction.RULE_REPLACE:
                case StrategyRuleChangedAction.GROUP_REPLACE:
                    // Rule-level edits and group replacement keep the row count and only rewrite
                    // that group's text.
                    ruleSummaryVM.RuleSummaryArray[index].RightText = GetRuleGroupSummaryText(ruleVM.GetFunctionArrayAt(index));
                    break;
            }
            // Relabels after any change: with rows A, B, C whose left labels are null, "或者" and
            // "或者", removing A leaves B first, and B's label is cleared to null.
            if (ruleSummaryVM.RuleSummaryArray.Count > 0)
            {
                ruleSummaryVM.RuleSummaryArray[0].LeftText = null;
                for (int i = 1; i < ruleSummaryVM.RuleSummaryArray.Count; ++i)
                {
                    StrategyRuleSummaryPartItem item = ruleSummaryVM.RuleSummaryArray[i];
                    // Only green group rows get the "或者" label; the buy section's trailing row
                    // uses #999999, so it keeps its own label.
                    if ("GREEN".Equals(item.LeftTextColor) && !"或者".Equals(item.LeftText))
                    {
                        item.LeftText = "或者";
                    }
                }
            }
        }

        /// <summary>
        /// Joins each rule's XML-encoded text with an orange separator inside a #333333 span; rules
        /// whose text is null are skipped.
        /// </summary>
        private string GetRuleGroupSummaryText(IEnumerable<IndicatorFunction> funcs)
        {
            List<string> displayTextArray = new List<string>();

            foreach (IndicatorFunction indicatorFunction in funcs)
            {
                string text = indicatorFunction.GetXMLEncodedRuleString();
                if (text != null)
                {
                    displayTextArray.Add(text);
                }
            }

            // For rule texts A and B this yields <span style="color:#333333">A<span
            // style="color:orange"> 并且 </span>B</span>; with no texts it is an empty outer span.
            return "<span style=\"color:#333333\">" + string.Join("<span style=\"color:orange\"> 并且 </span>", displayTextArray) + "</span>";
        }

        private ObservableCollection<StrategyRuleSummaryPartItem> GetRuleGroupsSummaryItems(IEnumerable<IEnumerable<IndicatorFunction>> funcArrays)
        {
            // Builds one green row per group, with the first left label null and the rest "或者",
            // the same layout the relabel loop in OnStrategyPartViewModelRuleChanged keeps.
            ObservableCollection<StrategyRuleSummaryPartItem> buyIndicatorGroupsSummaryItems = new ObservableCollection<StrategyRuleSummaryPartItem>();
            // Count() and ElementAt walk the sequence each time, so groups are read by position on
            // every pass.
            for(int i = 0; i < funcArrays.Count(); ++i)
            {
                buyIndicatorGroupsSummaryItems.Add(new StrategyRuleSummaryPartItem(i == 0 ? null : "或者", "GREEN", GetRuleGroupSummaryText(funcArrays.ElementAt(i)), "#333333"));
            }
            return buyIndicatorGroupsSummaryItems;
        }

        public ICommand SummaryClickCmd
        {
            get
            {
                // Each read of the property returns a new command; all of them act on the same two
                // lists.
                return new RelayCommand<StrategyRuleSummaryPartViewModel>(vm =>
                {
                    // Sections whose summary has not reached IsSuccessful cannot be opened.
                    if (!vm.IsSuccessful)
                    {
                        return;
                    }
                    // Keeps at most one active pair: the clicked section's summary and body are
                    // activated and any other active pair is deactivated, relying on the lists
                    // being index-aligned.
                    for (int i = 0; i < this.strategySummaryPartViewModelArray.Count; i++)
                    {
                        StrategyRuleSummaryPartViewModel summaryvm = this.strategySummaryPartViewModelArray[i];
                        StrategyRulePartViewModel bodyvm = this.strategyPartViewModelArray[i];
                        if (summaryvm == vm)
                        {
                            summaryvm.IsActive = true;
                            bodyvm.IsActive = true;
                        }
                        else if (summaryvm.IsActive)
                        {
                            // Only pairs that are currently active are touched, so inactive
                            // sections raise no changes.
                            summaryvm.IsActive = false;
                            bodyvm.IsActive = false;
                        }
                    }
                });        
            }
        }

        /// <summary>
        /// Refreshes the strategy from the parts before serializing, so the JSON always reflects
        /// the current UI rules.
        /// </summary>
        public override JToken GetRule()
        {
            this.GenerateStrategy();
            return this.strategy.ToJSON();
        }

        /// <summary>
        /// Only the three rule lists are rebuilt here; name, restrictions, sort, limit and position
        /// are written into the strategy by the change handlers as they happen.
        /// </summary>
        public override StrategyData GenerateStrategy()
        {
            this.strategy.BuyRules = this.GenerateIndicatorArrays(this.buyPartViewModel.GetRule());
            this.strategy.SellRules = this.GenerateIndicatorArrays(this.sellPartViewModel.GetRule());
            this.strategy.StoplossRules = this.GenerateIndicatorArrays(this.stoplossPartViewModel.GetRule());
            return this.strategy;
        }

        /// <summary>
        /// Expects an array of arrays from each part's GetRule; each inner element becomes a
        /// StrategyIndicatorData, and an empty outer array gives an empty list.
        /// </summary>
        private List<List<StrategyIndicatorData>> GenerateIndicatorArrays(JToken jsonArrays)
        {
            List<List<StrategyIndicatorData>> indicatorArrays = new List<List<StrategyIndicatorData>>();
            // A non-array at either level throws InvalidCastException, which GenerateStrategy and
            // GetRule do not catch.
            foreach (JToken jsonGroup in (JArray)jsonArrays)
            {
                List<StrategyIndicatorData> indicatorGroup = new List<StrategyIndicatorData>();
                foreach (JToken json in (JArray)jsonGroup)
                {
                    indicatorGroup.Add(new StrategyIndicatorData(json));
                }
                indicatorArrays.Add(indicatorGroup);
            }
            return indicatorArrays;
        }

        public override void OnRecieveMessageByKey(string key)
        {
            // Forwards the key to the body part of the first active section only; inactive or null
            // summaries are skipped.
            for (int i = 0; i < this.strategySummaryPartViewModelArray.Count; i++)
            {
                StrategyRuleSummaryPartViewModel summaryvm = this.strategySummaryPartViewModelArray[i];
                if (summaryvm == null || !summaryvm.IsActive)
                {
                    continue;
                }
                // If that active part does not implement IMessageReciever, the message is dropped
                // rather than passed to a later section.
                IMessageReciever reciever = this.strategyPartViewModelArray[i] as IMessageReciever;
                if (reciever == null)
                {
                    break;
                }
                reciever.OnRecieveMessageByKey(key);
                break;
            }
        }

        /// <summary>
        /// Sets the name part's properties; the strategy and summary rows change only through the
        /// PropertyChangedByKey handler, if those setters raise it.
        /// </summary>
        public override void SetNameAndDescription(string name, string description)
        {
            this.namePartViewModel.Name = name;
            this.namePartViewModel.Description = description;
        }
    }
}
