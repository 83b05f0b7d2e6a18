/*
 * Drives the wizard page that edits a rotation strategy through five sections: name, candidate
 * restrictions, stock-choice rules, switching and position sizing. Each section has an editing
 * view model and a summary panel. The constructor builds both from one shared strategy model,
 * subscribes to the editor's change events, and appends the pair to two parallel lists at the same
 * index. SummaryClickCmd and OnRecieveMessageByKey rely on that pairing. Change handlers write
 * edits back into the model and rewrite fixed rows of the matching summary. The stock-choice rules
 * load asynchronously, and GetRule and GenerateStrategy copy the editor's current choice rules
 * into the model before it is serialized.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Strategy.Common;
using quant.ViewModels.Strategy.Round;
using quant.Views;
using quant.Views.Strategy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    /// <summary>
    /// 轮动策略创建向导页ViewModel
    /// </summary>
    class StrategyRoundTypeViewModel: StrategyViewModelBase
    {
        /// <summary>
        /// 父节点VM
        /// </summary>
        private ViewModelBase parentVM;
        /// <summary>
        /// The admin code-edit command casts this parent to StrategyCreateWindowModel to reach its
        /// prompt view model, so that command only works when the parent is of that type.
        /// </summary>
        public ViewModelBase ParentVM {
            get { return parentVM; }
        }

        /// <summary>
        /// 对应的策略对象
        /// </summary>
        private RoundStrategyData strategy;

        /// <summary>
        /// 策略规则摘要VM数组
        /// </summary>
        private List<StrategyRuleSummaryPartViewModel> strategySummaryPartViewModelArray;
        /// <summary>
        /// 策略规则摘要VM数组
        /// </summary>
        public List<StrategyRuleSummaryPartViewModel> StrategySummaryPartViewModelArray
        {
            // The constructor fills the backing field directly, so no change notification is
            // raised while the page is being built.
            get { return strategySummaryPartViewModelArray; }
            set
            {
                // Replacing the list raises a notification, but adding to or removing from the
                // existing list does not.
                strategySummaryPartViewModelArray = value;
                NotifyPropertyChanged("StrategySummaryPartViewModelArray");
            }
        }

        /// <summary>
        /// 策略规则VM数组
        /// </summary>
        private List<StrategyRulePartViewModel> strategyPartViewModelArray;
        /// <summary>
        /// 策略规则VM数组
        /// </summary>
        public List<StrategyRulePartViewModel> StrategyPartViewModelArray
        {
            // This list is kept parallel to StrategySummaryPartViewModelArray: the editor at index
            // i belongs to the summary at index i.
            get { return strategyPartViewModelArray; }
            set
            {
                // Assigning a new list here without assigning a matching summary list would break
                // the index pairing that SummaryClickCmd depends on.
                strategyPartViewModelArray = value;
                NotifyPropertyChanged("StrategyPartViewModelArray");
            }
        }
        /// <summary>
        /// Each editor field is paired with the summary it updates. The handlers address summary
        /// rows by fixed indexes that the constructor sets up.
        /// </summary>
        private StrategyNamePartViewModel namePartViewModel;
        private StrategyRuleSummaryPartViewModel nameSummaryPartViewModel;

        /// <summary>
        /// The restriction summary has four rows: 0 boards, 1 stock types, 2 buy-side restrictions,
        /// 3 sell-side restrictions.
        /// </summary>
        private StrategyRestrictPartViewModel restrictPartViewModel;
        private StrategyRuleSummaryPartViewModel restrictSummaryPartViewModel;

        /// <summary>
        /// The choice summary holds one row per listed rule group, followed by a final sort/limit
        /// row. Several handlers assume that sort row is always the last item.
        /// </summary>
        private StrategyChoicePartViewModel choicePartViewModel;
        private StrategyRuleSummaryPartViewModel choiceSummaryPartViewModel;

        /// <summary>
        /// The transfer summary has a single row built from SwitchRule.GetRuleString().
        /// </summary>
        private StrategyTransferPartViewModel transferPartViewModel;
        private StrategyRuleSummaryPartViewModel transferSummaryPartViewModel;

        /// <summary>
        /// The position summary has a single row derived from PositionRule.Args[0].
        /// </summary>
        private StrategyPositionPartViewModel positionPartViewModel;
        private StrategyRuleSummaryPartViewModel positionSummaryPartViewModel;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="strategy">策略model实例</param>
        /// <param name="parentVM">父viewmodel引用</param>
        public StrategyRoundTypeViewModel(StrategyData strategy, ViewModelBase parentVM)
        {
            // The parent is stored before anything else because the admin edit command's closure
            // reads it later.
            this.parentVM = parentVM;
            // Later sections read SwitchRule, SortRule and Limit from this field, so the argument
            // is expected to be a RoundStrategyData.
            this.strategy = strategy as RoundStrategyData;
            this.strategySummaryPartViewModelArray = new List<StrategyRuleSummaryPartViewModel>();
            this.strategyPartViewModelArray = new List<StrategyRulePartViewModel>();

            //策略信息部分VM
            nameSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(isActive:false, title: new StrategyRuleSummaryTitle(title: "策略信息"),
                ruleSummaryArray: new ObservableCollection<StrategyRuleSummaryPartItem> {
                    new StrategyRuleSummaryPartItem(leftText:"名称", leftTextColor:"#333333",rightText: string.IsNullOrEmpty(strategy.StrategyName)?"暂无命名": strategy.StrategyName, rightTextColor: string.IsNullOrEmpty(strategy.StrategyName) ? "#999999" : "#333333"),
                    new StrategyRuleSummaryPartItem(leftText:"描述", leftTextColor:"#333333", rightText: string.IsNullOrEmpty(strategy.StrategyDescription) ? "暂无描述" : strategy.StrategyDescription, rightTextColor: string.IsNullOrEmpty(strategy.StrategyDescription) ? "#999999" : "#333333")
                }
            );
            // The summary above shows a grey placeholder when the name or description is null or
            // empty. The editor starts from the same raw values.
            this.namePartViewModel = CreateStrategyNamePartViewModel(strategy);
            this.namePartViewModel.PropertyChangedByKey += OnStrategyNamePartViewModelPropertyChanged;
            // Only the name section starts active, so the page opens on it. SummaryClickCmd moves
            // the active flag afterwards.
            nameSummaryPartViewModel.IsActive = true;
            this.namePartViewModel.IsActive = true;
            // The add order fixes the indexes of the two parallel lists: name 0, restrictions 1,
            // choice 2, transfer 3, position 4.
            this.strategySummaryPartViewModelArray.Add(nameSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(namePartViewModel);

            //策略约定部分VM
            restrictSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(isActive: false, title: new StrategyRuleSummaryTitle(title: "策略约定"),
                ruleSummaryArray: new ObservableCollection<StrategyRuleSummaryPartItem> {
                    new StrategyRuleSummaryPartItem(rightText:strategy.CandidatesRule.GetBoardString(0)),
                    new StrategyRuleSummaryPartItem(leftText:"并且", leftTextColor:"ORANGE",rightText:strategy.CandidatesRule.GetSTString(0)),
                    new StrategyRuleSummaryPartItem(leftText:"并且", leftTextColor:"ORANGE",rightText: strategy.CandidatesRule.GetBuyRestrictString(0)),
                    new StrategyRuleSummaryPartItem(leftText:"并且", leftTextColor:"ORANGE",rightText: strategy.CandidatesRule.GetSellRestrictString(0))
                }
            );
            // The restriction summary rows above are built with the same CandidatesRule string
            // getters that the restriction handler calls on each change.
            restrictPartViewModel = CreateStrategyRestrictPartViewModel(strategy);
            restrictPartViewModel.PropertyChangedByKey += OnStrategyRestrictPartViewModelPropertyChanged;
            // This pair must stay at index 1 in both lists.
            this.strategySummaryPartViewModelArray.Add(restrictSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(restrictPartViewModel);

            //选股规则部分VM
            //自定义编辑按钮
            var editSummaryCmd =
                !User.GetInstance().IsAdmin ? null: new RelayCommand(() =>
                {
                    // The edit command is only created for admin users; other users get a null
                    // command and no title button icon.
                    var prompt = ((StrategyCreateWindowModel)parentVM).PromptVM;

                    // This blocks editing while the deferred initial load is marked as in
                    // progress. GetRule below would otherwise rebuild ChoiceRules from an editor
                    // whose function arrays have not been set yet.
                    if (choiceSummaryPartViewModel.IsLoading)
                    {
                        prompt.ShowFail("还未完成初始化", 1000);
                        return;
                    }
                    // GetRule is called only for its side effect: it copies the editor's current
                    // rules into strategy.ChoiceRules, so the dialog's initial code reflects
                    // unsaved edits.
                    GetRule();

                    // The dialog edits the choice rules as JSON text, in the same form that
                    // GetIndicatorArraysByJSON and GenerateIndicatorArrays read back.
                    var dialogVM = new StrategyRuleCodeEditDialogModel(
                        pVM: prompt,
                        title: "编辑选股规则",
                        initCode: StrategyData.GetJSONByIndicatorArrays(this.strategy.ChoiceRules).ToString(),
                        successCallback: (ruleText) =>
                        {
                            // The callback answers with a promise. It resolves with the new
                            // function arrays on success, or rejects with a message string
                            // describing why the code was refused.
                            return new Promise<object, string>((resolve, reject) =>
                            {
                              // 语法验证
                              try
                                {
                                    // The expected shape is an array of groups, each an array of
                                    // rule objects. The summaries join groups with "or" and rules
                                    // within a group with "and".
                                    var jsonArrays = JToken.Parse(ruleText);
                                    // Casting each element to JArray throws for a non-array
                                    // element. The catch below then reports it as a syntax error.
                                    foreach (JArray jsonArray in jsonArrays)
                                    {
                                        foreach (JToken jsonToken in jsonArray) {
                                            // Each rule's ruleid is read. Ids 1001, 1002 and 1003
                                            // are refused, because the rejection text identifies
                                            // them as take-profit and stop-loss rules.
                                            var id = JSONHelper.GetDataByName<int>(jsonToken, "ruleid", JTokenType.None);
                                            if (id == 1001 || id == 1002 || id == 1003) {
                                                // The return only leaves this lambda. The promise is
                                                // already settled by the reject, and no editor state
                                                // has been changed yet.
                                                reject("当前代码包含止盈止损规则（id不能为1001, 1002, 1003）。");
                                                return;
                                            }
                                        }
                                    };

                                    // The parsed JSON becomes indicator data and then,
                                    // asynchronously, function arrays. The editor and summary
                                    // change only if that conversion succeeds.
                                    StrategyData.GetIndicatorFunctionArrays(StrategyData.GetIndicatorArraysByJSON(jsonArrays))
                                    .Then(funcArrays =>
                                    {
                                        // 更新策略规则指示器摘要
                                        choicePartViewModel.SetFunctionArrays(funcArrays);
                                        // The summary is rebuilt from scratch and the sort/limit
                                        // row is appended again, keeping that row last.
                                        choiceSummaryPartViewModel.RuleSummaryArray = GetRuleGroupsSummaryItems(funcArrays);
                                        choiceSummaryPartViewModel.RuleSummaryArray.Add(new StrategyRuleSummaryPartItem(leftText: "最后",
                                        leftTextColor: "#999999", rightText: $"满足以上条件的股票，按照{this.strategy.SortRule.GetSortTypeName()}，{this.strategy.SortRule.GetIsAscendingName()}排序，选出排名前{this.strategy.Limit}名的股票", rightTextColor: "#333333")); 
                                        // GetRule runs again so that strategy.ChoiceRules now
                                        // matches the function arrays just loaded into the editor.
                                        GetRule();
                                        resolve(funcArrays);
                                    },
                                    error => reject(error)
                                    );
                                }
                                catch
                                {
                                    // Any exception raised while parsing or walking the JSON gives
                                    // this single generic message.
                                    reject("规则代码语法错误");
                                }
                            });
                        }
                    );
                    // The dialog opens modally, owned by the parent view model.
                    new DialogService().ShowDialog<StrategyRuleCodeEditDialog>(this.parentVM, dialogVM);
                });

           // The title's code button and its command only appear for admins. The initial summary
           // holds just the sort/limit row until the rules load.
           this.choiceSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(isActive: false, title: new StrategyRuleSummaryTitle(title: "选股规则", titleButtonIcon: User.GetInstance().IsAdmin ? "Code" : null, titleButtonCommand: editSummaryCmd),
                ruleSummaryArray: new ObservableCollection<StrategyRuleSummaryPartItem> {
                    new StrategyRuleSummaryPartItem(leftText:"最后", leftTextColor:"#999999", rightText: $"满足以上条件的股票，按照{this.strategy.SortRule.GetSortTypeName()}，{this.strategy.SortRule.GetIsAscendingName()}排序，选出排名前{this.strategy.Limit}名的股票", rightTextColor: "#333333")
                }
            );
            // The choice editor starts with empty function arrays. The deferred load below fills
            // it when the strategy already has rules.
            this.choicePartViewModel = CreateStrategyChoicePartViewModel(this.strategy);
            // Two overloads share this handler name. This one handles changes to the group and
            // rule structure.
            this.choicePartViewModel.OnRuleChanged += OnStrategyChoicePartViewModelRuleChanged;
            // 兼容错误的排序规则设置
            this.choicePartViewModel.PropertyChangedByKey += OnStrategyChoicePartViewModelRuleChanged;
            // This pair must stay at index 2 in both lists.
            this.strategySummaryPartViewModelArray.Add(choiceSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(choicePartViewModel);

            // The load is skipped when there are no rules. In that case the summary keeps only its
            // sort row and IsLoading is never set.
            if (this.strategy.ChoiceRules.Count > 0)
            {
                // 异步获取函数指标数组集合用于初始化选股规则视图 
                TimerHelper.SetTimeout(() =>
                {
                    // The work runs on a 10 ms timeout, so the constructor returns before the
                    // asynchronous indicator lookup starts.
                    choiceSummaryPartViewModel.IsLoading = true;
                    StrategyData.GetIndicatorFunctionArrays(this.strategy.ChoiceRules)
                    .Then(funArrays =>
                    {
                        // On success the editor and summary are filled from the same arrays, and
                        // the sort row is appended last as in the edit callback.
                        choicePartViewModel.SetFunctionArrays(funArrays);
                        choiceSummaryPartViewModel.RuleSummaryArray = GetRuleGroupsSummaryItems(funArrays);
                        choiceSummaryPartViewModel.RuleSummaryArray.Add(new StrategyRuleSummaryPartItem(leftText: "最后",
                        leftTextColor: "#999999", rightText: $"满足以上条件的股票，按照{this.strategy.SortRule.GetSortTypeName()}，{this.strategy.SortRule.GetIsAscendingName()}排序，选出排名前{this.strategy.Limit}名的股票", rightTextColor: "#333333"));
                        // Success and failure are reported through separate flags. On failure the
                        // summary keeps only its sort row.
                        choiceSummaryPartViewModel.IsSuccessful = true;
                    },
                    error => choiceSummaryPartViewModel.IsFailed = true);
                }, 10, false);
            }
            //调仓规则部分VM
            this.transferSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(isActive: false, title: new StrategyRuleSummaryTitle(title: "调仓规则"),
                ruleSummaryArray: new ObservableCollection<StrategyRuleSummaryPartItem> {
                    new StrategyRuleSummaryPartItem(rightText:this.strategy.SwitchRule.GetRuleString())
                }
            );
            // The transfer editor starts from SwitchRule's N, Tradeday and Peroid. Its later
            // SwitchData change replaces the whole rule.
            this.transferPartViewModel =CreateStrategyTransferPartViewModel(this.strategy);
            this.transferPartViewModel.PropertyChangedByKey += OnStrategyTransferPartViewModelPropertyChanged;
            this.strategySummaryPartViewModelArray.Add(transferSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(transferPartViewModel);

            //仓位管理部分VM
            this.positionSummaryPartViewModel = new StrategyRuleSummaryPartViewModel(isActive: false, title: new StrategyRuleSummaryTitle(title: "仓位管理"),
                ruleSummaryArray: new ObservableCollection<StrategyRuleSummaryPartItem> {
                    new StrategyRuleSummaryPartItem(rightText:$"按照资金额度，等分{strategy.PositionRule.Args[0]}仓位，每只股票买入一个仓位")
                }
            );
            // The position count comes from the first element of PositionRule.Args, cast to int,
            // and the handler writes it back to that same slot.
            this.positionPartViewModel = CreateStrategyPositionPartViewModel(strategy);
            this.positionPartViewModel.PropertyChangedByKey += OnStrategyPositionPartViewModelPropertyChanged;
            this.strategySummaryPartViewModelArray.Add(positionSummaryPartViewModel);
            this.strategyPartViewModelArray.Add(positionPartViewModel);
        }

        private StrategyNamePartViewModel CreateStrategyNamePartViewModel(StrategyData strategy)
        {
            // The name and description are copied as they are, including null, into the editor.
            return new StrategyNamePartViewModel() { Name = strategy.StrategyName, Description = strategy.StrategyDescription };
        }
        private void OnStrategyNamePartViewModelPropertyChanged(string key, object value)
        {
            // A non-string value becomes null. That counts as empty, so the placeholder text and
            // grey colour are shown.
            string stringValue = value as string;
            switch (key)
            {
                case "Name":
                    strategy.StrategyName = stringValue;
                    // Row 0 of the name summary is the name and row 1 is the description, matching
                    // the order the constructor built them in.
                    nameSummaryPartViewModel.RuleSummaryArray[0].RightText = string.IsNullOrEmpty(stringValue) ? "暂无命名" : stringValue;
                    nameSummaryPartViewModel.RuleSummaryArray[0].RightTextColor = string.IsNullOrEmpty(stringValue) ? "#999999" : "#333333";
                    break;
                case "Description":
                    // For the description the summary is updated before the model. The order has
                    // no effect, because both read the same stringValue.
                    nameSummaryPartViewModel.RuleSummaryArray[1].RightText = string.IsNullOrEmpty(stringValue) ? "暂无描述" : stringValue;
                    nameSummaryPartViewModel.RuleSummaryArray[1].RightTextColor = string.IsNullOrEmpty(stringValue) ? "#999999" : "#333333";
                    strategy.StrategyDescription = stringValue;
                    break;
            }
        }

        private StrategyRestrictPartViewModel CreateStrategyRestrictPartViewModel(StrategyData strategy)
        {
            // Each checkbox starts checked when its token appears in the Board or ST list. These
            // are the same tokens that the restriction handler derives from the property keys.
            var candidatesRule = strategy.CandidatesRule;
            var restrictPartVM = new StrategyRestrictPartViewModel() {
                IsSH = candidatesRule.Board.IndexOf("SH") > -1,
                IsSZ = candidatesRule.Board.IndexOf("SZ") > -1,
                IsCYB = candidatesRule.Board.IndexOf("CYB") > -1,
                IsZXB = candidatesRule.Board.IndexOf("ZXB") > -1,
                IsBuyST = candidatesRule.ST.IndexOf("ST") > -1,
                IsBuyStarST = candidatesRule.ST.IndexOf("*ST") > -1,
                IsBuyNormal = candidatesRule.ST.IndexOf("NORMAL") > -1,
                IsNotBuyLimitUp = candidatesRule.IgnoreUpLimit,
                IsNotBuyLimitDown = candidatesRule.IgnoreDownLimit,
                IsNotSellLimitDown = candidatesRule.HoldDownLimit,
                IsNotSellLimitUp = candidatesRule.HoldUpLimit,
                IsNotBuyNew = candidatesRule.IgnoreNewShares,
                NewShares = candidatesRule.AfterIPOPeroid + "_" + candidatesRule.AfterIPOCount,
            };
            // NewShares packs the period and count as "p_n", for example a count of 5 gives "p_5".
            // The NewShares handler splits that text back on '_'.
            restrictPartVM.StartRecord();
            return restrictPartVM;
        }
        private void OnStrategyRestrictPartViewModelPropertyChanged(string key, object value)
        {
            // The add and remove helpers return a code. 0 clears the error, and any other value
            // shows the at-least-one message, for example when the last board is unchecked.
            int code = 0;
            switch (key)
            {
                case "IsSH":
                case "IsSZ":
                case "IsCYB":
                case "IsZXB":
                    // The name is the key without its "Is" prefix, so "IsCYB" becomes "CYB".
                    var boardName = key.Substring(2);
                    // value must be a bool here, otherwise the cast throws.
                    code = (bool)value ? strategy.CandidatesRule.AddBoardByName(boardName) : strategy.CandidatesRule.RemoveBoardByName(boardName);
                    restrictPartViewModel.BoardError = code == 0 ? null : "请选择至少一个板块";
                    restrictSummaryPartViewModel.RuleSummaryArray[0].RightText = strategy.CandidatesRule.GetBoardString(0);
                    break;
                case "IsBuyST":
                case "IsBuyStarST":
                case "IsBuyNormal":
                    // "IsBuyStarST" becomes "StarST", then "*ST". "IsBuyNormal" becomes "NORMAL"
                    // and "IsBuyST" becomes "ST". These match the tokens checked when the editor
                    // was created.
                    var stName = key.Substring(5).Replace("Star", "*").ToUpper();
                    code = (bool)value ? strategy.CandidatesRule.AddSTByName(stName) : strategy.CandidatesRule.RemoveSTByName(stName);
                    restrictPartViewModel.STError = code == 0 ? null : "请选择至少一种股票类型";
                    restrictSummaryPartViewModel.RuleSummaryArray[1].RightText = strategy.CandidatesRule.GetSTString(0);
                    break;
                case "IsNotBuyLimitUp":
                    restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = strategy.CandidatesRule.GetBuyRestrictString(0);
                    break;
                // Row 2 summarises the buy-side restrictions: limit moves and new shares. Row 3
                // summarises the sell-side hold rules.
                case "IsNotBuyLimitDown":
                    strategy.CandidatesRule.IgnoreDownLimit = (bool)value;
                    restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = strategy.CandidatesRule.GetBuyRestrictString(0);
                    break;
                case "IsNotSellLimitDown":
                    restrictSummaryPartViewModel.RuleSummaryArray[3].RightText = strategy.CandidatesRule.GetSellRestrictString(0);
                    break;
                case "IsNotSellLimitUp":
                    strategy.CandidatesRule.HoldUpLimit = (bool)value;
                    restrictSummaryPartViewModel.RuleSummaryArray[3].RightText = strategy.CandidatesRule.GetSellRestrictString(0);
                    break;
                case "IsNotBuyNew":
                    // The new-shares flag and the IPO period/count both feed the buy-restriction
                    // text in row 2.
                    strategy.CandidatesRule.IgnoreNewShares = (bool)value;
                    restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = strategy.CandidatesRule.GetBuyRestrictString(0);
                    break;
                case "NewShares":
                    var newSharesText = value as string;
                    // Empty text is ignored, so the model keeps its previous period and count.
                    if (!string.IsNullOrEmpty(newSharesText)) {
                        // Expects the "period_count" form built in
                        // CreateStrategyRestrictPartViewModel: part 0 is the period string and
                        // part 1 is the count.
                        var newSharesTexts = newSharesText.Split('_');
                        strategy.CandidatesRule.AfterIPOPeroid = newSharesTexts[0];
                        strategy.CandidatesRule.AfterIPOCount = Utils.NumberHelper.ParseInt(newSharesTexts[1]);
                        restrictSummaryPartViewModel.RuleSummaryArray[2].RightText = strategy.CandidatesRule.GetBuyRestrictString(0);
                    }
                    break;
            }
        }

        private StrategyChoicePartViewModel CreateStrategyChoicePartViewModel(RoundStrategyData strategy)
        {
            // The function arrays start empty. The limit flag, sort type, sort direction and
            // selection count are copied from the model.
            return new StrategyChoicePartViewModel(funcArrays: new ObservableCollection<ObservableCollection<IndicatorFunction>>(), isLimited: strategy.IsLimited, sortType: strategy.SortRule.SortType, isAscending: strategy.SortRule.IsAscending,selectionCount:strategy.Limit);
        }
        private void OnStrategyChoicePartViewModelRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            // Forwards the event to the shared handler with the choice section's summary and its
            // indicator-groups view model.
            OnStrategyPartViewModelRuleChanged(choiceSummaryPartViewModel, choicePartViewModel.ChoiceIndicatorGroupsVM, e);
        }
        private void OnStrategyChoicePartViewModelRuleChanged(string key, object value)
        {
            switch (key)
            {
                case "SortTypeName":
                case "SortRule":
                    // Both keys rebuild the whole sort rule from the editor, not only the field
                    // that changed.
                    strategy.SortRule = choicePartViewModel.GetSortData();
                    break;
                case "SelectionCount":
                    strategy.Limit = choicePartViewModel.GetSelectionCount();
                    break;
            }
            // After any keyed change the last summary row is rewritten. For example, a Limit of 10
            // ends the text with "前10名的股票". This relies on the sort row being last.
            choiceSummaryPartViewModel.RuleSummaryArray[choiceSummaryPartViewModel.RuleSummaryArray.Count - 1].RightText = $"满足以上条件的股票，按照{strategy.SortRule.GetSortTypeName()}，{strategy.SortRule.GetIsAscendingName()}排序，选出排名前{strategy.Limit}名的股票";
        }

        private StrategyTransferPartViewModel CreateStrategyTransferPartViewModel(RoundStrategyData strategy)
        {
            // The three switching values are passed as they are, and the editor reports changes
            // back as one StrategySwitchData object.
            return new StrategyTransferPartViewModel(strategy.SwitchRule.N,
                strategy.SwitchRule.Tradeday,
                strategy.SwitchRule.Peroid);
        }
        private void OnStrategyTransferPartViewModelPropertyChanged(string key, object value)
        {
            if (key.Equals("SwitchData"))
            {
                // Any key other than "SwitchData" is ignored. The value replaces the model's
                // SwitchRule, and the summary row is regenerated from it.
                strategy.SwitchRule = (StrategySwitchData)value;
                transferSummaryPartViewModel.RuleSummaryArray[0].RightText = strategy.SwitchRule.GetRuleString();
            }
        }

        private StrategyPositionPartViewModel CreateStrategyPositionPartViewModel(StrategyData strategy)
        {
            return new StrategyPositionPartViewModel((int)strategy.PositionRule.Args[0]);
        }
        private void OnStrategyPositionPartViewModelPropertyChanged(string key, object value)
        {
            if (key.Equals("Positions"))
            {
                // The count goes back into Args[0]. For example, 5 shows "等分5仓位" in the summary. A
                // non-int value makes the cast throw.
                strategy.PositionRule.Args[0] = (int)value;
                positionSummaryPartViewModel.RuleSummaryArray[0].RightText = $"按照资金额度，等分{(int)value}仓位，每只股票买入一个仓位";
            }
        }
        private void OnStrategyPartViewModelRuleChanged(StrategyRuleSummaryPartViewModel ruleSummaryVM, StrategyIndicatorGroupsPartViewModel ruleVM, StrategyRuleChangedEventArgs e)
        {
            // The event's group index is translated by the groups view model before it is used as
            // a summary row index. Freeze and unfreeze remove and insert rows, so the summary
            // lists only groups that are not frozen.
            int index = ruleVM.TranslateToEnabledGroupIndex(e.GroupIndex);
            switch (e.Action)
            {
                case StrategyRuleChangedAction.GROUP_ADD:
                case StrategyRuleChangedAction.GROUP_UNFREEZE:
                    // A new or unfrozen group gets an "or" row with a grey "(empty)" placeholder
                    // at its position. The text is filled in right away if the group already has
                    // functions.
                    ruleSummaryVM.RuleSummaryArray.Insert(index, new StrategyRuleSummaryPartItem(leftText: "或者", rightText: "（空）", leftTextColor: "GREEN", rightTextColor: "#999999"));
                    StrategyIndicatorGroupPartViewModel group = e.Data as StrategyIndicatorGroupPartViewModel;
                    if (group != null && group.Funcs != null && group.Funcs.Count > 0)
                    {
                        ruleSummaryVM.RuleSummaryArray[index].RightText = GetRuleGroupSummaryText(ruleVM.GetFunctionArrayAt(index));
                    }
                    break;
                case StrategyRuleChangedAction.GROUP_REMOVE:
                case StrategyRuleChangedAction.GROUP_FREEZE:
                    // Removing or freezing a group deletes its row. The rows after it shift up by
                    // one.
                    ruleSummaryVM.RuleSummaryArray.RemoveAt(index);
                    break;
                case StrategyRuleChangedAction.RULE_ADD:
                case StrategyRuleChangedAction.RULE_REMOVE:
                case StrategyRuleChangedAction.RULE_REPLACE:
                case StrategyRuleChangedAction.GROUP_REPLACE:
                    // Any change inside a group regenerates that group's whole text from its
                    // current function array.
                    ruleSummaryVM.RuleSummaryArray[index].RightText = GetRuleGroupSummaryText(ruleVM.GetFunctionArrayAt(index));
                    break;
            }
            // The first row never shows the "or" prefix. For example, after the first group is
            // removed, the former second row moves to the top and its prefix is cleared here.
            if (ruleSummaryVM.RuleSummaryArray.Count > 0)
            {
                ruleSummaryVM.RuleSummaryArray[0].LeftText = null;
            }
        }
        /// <summary>
        /// Builds span markup: rules whose encoded string is null are skipped, and the rest are
        /// joined by an orange " and " separator. A group with no usable rules gives an empty span.
        /// </summary>
        private string GetRuleGroupSummaryText(IEnumerable<IndicatorFunction> funcs)
        {
            var ruleTexts = new List<string>();
            foreach (IndicatorFunction func in funcs)
            {
                var ruleText = func.GetXMLEncodedRuleString();
                if (ruleText != null)
                {
                    ruleTexts.Add(ruleText);
                }
            }
            return $"<span style=\"color:#333333\">{ String.Join("<span style=\"color:orange\"> 并且 </span>", ruleTexts)}</span>";
        }
        /// <summary>
        /// Each group becomes one row. The first row has no prefix and every later row is prefixed
        /// "or". Count and ElementAt enumerate the input again on each iteration.
        /// </summary>
        private ObservableCollection<StrategyRuleSummaryPartItem> GetRuleGroupsSummaryItems(IEnumerable<IEnumerable<IndicatorFunction>> funcArrays)
        {
            ObservableCollection<StrategyRuleSummaryPartItem> items = new ObservableCollection<StrategyRuleSummaryPartItem>();
            int length = funcArrays.Count();
            for (int i = 0; i < length; i++)
            {
                items.Add(new StrategyRuleSummaryPartItem(leftText: i == 0 ? null : "或者", rightText: GetRuleGroupSummaryText(funcArrays.ElementAt(i)), leftTextColor: "GREEN", rightTextColor: "#333333"));
            }
            return items;
        }

        /// <summary>
        /// 摘要点击命令
        /// </summary>
        public ICommand SummaryClickCmd
        {
            get
            {
                // Each read of this property builds a new command instance.
                return new RelayCommand<StrategyRuleSummaryPartViewModel>((vm) =>
                {
                    // Walks both parallel lists together. The clicked summary and its editor are
                    // activated, and any other active pair is deactivated. Clicking the active
                    // summary leaves it active.
                    for (int i = 0; i < strategySummaryPartViewModelArray.Count; ++i)
                    {
                        StrategyRuleSummaryPartViewModel summaryPartVM = strategySummaryPartViewModelArray[i];
                        StrategyRulePartViewModel partVM = strategyPartViewModelArray[i];
                        if (summaryPartVM == vm)
                        {
                            summaryPartVM.IsActive = true;
                            partVM.IsActive = true;
                        }
                        else
                        {
                            if (summaryPartVM.IsActive)
                            {
                                summaryPartVM.IsActive = false;
                                partVM.IsActive = false;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 重写获取策略规则
        /// </summary>
        /// <returns>策略规则</returns>
        public override JToken GetRule()
        {
            // GenerateStrategy runs first so that ChoiceRules reflects the editor before the model
            // is serialized.
            GenerateStrategy();
            return strategy.ToJSON(0);
        }

        public override StrategyData GenerateStrategy()
        {
            // Only ChoiceRules is rebuilt here. The other sections were already written into the
            // model by their change handlers.
            strategy.ChoiceRules = GenerateIndicatorArrays(choicePartViewModel.GetRule());
            return strategy;
        }

        /// <summary>
        /// 重写通信实现
        /// </summary>
        /// <param name="key">消息key</param>
        public override void OnRecieveMessageByKey(string key)
        {
            // A message goes only to editors whose paired summary is active and that implement
            // IMessageReciever. Null summaries are skipped.
            for (int i = 0; i < strategySummaryPartViewModelArray.Count; i++) {
                if (strategySummaryPartViewModelArray[i] != null && strategySummaryPartViewModelArray[i].IsActive) {
                    var reciever = strategyPartViewModelArray[i] as IMessageReciever;
                    if (reciever != null) {
                        reciever.OnRecieveMessageByKey(key);
                    }
                }
            }
        }

        /// <summary>
        /// 设置策略名和描述（用以支持加工策略单独设置VM）
        /// </summary>
        /// <param name="name">策略名</param>
        /// <param name="description">描述</param>
        public override void SetNameAndDescription(string name, string description) {
            // This assigns through the name editor instead of the model. The strategy and summary
            // change only when that editor reports the change through
            // OnStrategyNamePartViewModelPropertyChanged.
            this.namePartViewModel.Name = name;
            this.namePartViewModel.Description = description;
        }
        /// <summary>
        /// 反解析内部代码规则的json格式，返回数组版
        /// </summary>
        /// <param name="jsonArrays">内部代码json格式</param>
        /// <returns></returns>
        private List<List<StrategyIndicatorData>> GenerateIndicatorArrays(JToken jsonArrays)
        {
            // This is the inverse of the JSON rule form: each outer element becomes a group list,
            // and each token inside it becomes a StrategyIndicatorData. A non-array element makes
            // the cast throw.
            List<List<StrategyIndicatorData>> indicatorArrays = new List<List<StrategyIndicatorData>>();
            foreach (JArray jsonArray in jsonArrays)
            {
                List<StrategyIndicatorData> indicatorArray = new List<StrategyIndicatorData>();
                foreach (JToken jsonToken in jsonArray)
                {
                    indicatorArray.Add(new StrategyIndicatorData(jsonToken));
                }
                indicatorArrays.Add(indicatorArray);
            }
            return indicatorArrays;
        }
    }
}
