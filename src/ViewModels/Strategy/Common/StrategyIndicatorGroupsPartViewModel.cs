/*
 * Manages a list of indicator groups. It keeps the raw function lists and one group view model per
 * list side by side at the same indexes, and each view model shares its list object with the raw
 * collection. Group view models report clicks, freezes, closes and cell edits through callbacks
 * into this class. These callbacks turn the view model into its index and call the same add,
 * remove, freeze and cell methods that undo and redo use. Those methods raise the five change
 * events, which the constructor routes to OnRuleChanged. OnRuleChanged renumbers titles, forwards
 * RuleChanged and records undoable actions, and GetRule serializes the enabled groups into nested
 * JSON arrays.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyIndicatorGroupsPartViewModel : StrategyRulePartViewModel, IMessageReciever
    {
        /// <summary>
        /// Every event carries StrategyRuleChangedEventArgs with an action, a group index, a rule
        /// index (-1 for group actions) and a Data object that undo and redo later read back.
        /// </summary>
        public delegate void RuleChangeEvent(object sender, StrategyRuleChangedEventArgs e);

        /// <summary>
        /// Raised before a user's close request removes a group. A handler can set Handled on the
        /// args to keep the group.
        /// </summary>
        public event RuleChangeEvent BeforeGroupRemoved = null;
        public event RuleChangeEvent GroupRemoved = null;
        public event RuleChangeEvent GroupAdded = null;
        public event RuleChangeEvent CellRemoved = null;
        public event RuleChangeEvent CellAdded = null;
        public event RuleChangeEvent CellChanged = null;

        /// <summary>
        /// Forwarded from OnRuleChanged for each routed change event, after any title renumbering.
        /// </summary>
        public event RuleChangeEvent RuleChanged = null;    // 规则改变的事件绑定

        /// <summary>
        /// Receives GROUP_ADD, GROUP_REMOVE, GROUP_FREEZE, GROUP_UNFREEZE, RULE_ADD and RULE_REMOVE
        /// actions. RULE_REPLACE changes are forwarded but not pushed.
        /// </summary>
        private UndoHelper<StrategyRuleChangedEventArgs> undoHelper = new UndoHelper<StrategyRuleChangedEventArgs>();        // 撤销和重做的辅助类

        private string title;                                                       // 小组名称
        /// <summary>
        /// Parallel to groupVMs. Index i of both refers to the same group, and groupVMs[i].Funcs is
        /// the same collection object as funcArrays[i].
        /// </summary>
        private ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays; // 所有组
        private ObservableCollection<StrategyIndicatorGroupPartViewModel> groupVMs; // 所有组的VM集合
        // 验证指标函数的函数
        private Func<IndicatorFunction, bool> verifyIndicatorFunction;

        #region binding attributes
        public ObservableCollection<StrategyIndicatorGroupPartViewModel> GroupVMs { get { return groupVMs; } set { groupVMs = value; NotifyPropertyChanged("GroupVMs"); } }
        #endregion

        public StrategyIndicatorGroupsPartViewModel(string title, ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays, Func<IndicatorFunction, bool> verifyIndicatorFunction)
        {
            this.title = title;
            this.verifyIndicatorFunction = verifyIndicatorFunction;
            SetFunctionArrays(funcArrays);

            // Because of these subscriptions, every later change, including replays from undo and
            // redo, passes through OnRuleChanged.
            GroupAdded += OnRuleChanged;
            GroupRemoved += OnRuleChanged;
            CellAdded += OnRuleChanged;
            CellRemoved += OnRuleChanged;
            CellChanged += OnRuleChanged;
        }

        /// <summary>
        /// 由于VM内只有激活的组被加进去，需要转换一个index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int TranslateToEnabledGroupIndex(int index)
        {
            // Starts at -1 and adds one for each enabled group before index, one for index itself,
            // and one for every position beyond groupVMs. Within range, the result is the number
            // of enabled groups before index. Example: with groups [enabled, frozen, enabled],
            // index 2 gives 1, since only group 0 is enabled before it.
            int invalidCount = -1;
            for (int i = 0; i <= index; i++)
            {
                if (i >= groupVMs.Count)
                {
                    invalidCount++;
                }
                else if (i != index)
                {
                    if (groupVMs[i].IsRuleEnabled)
                    {
                        invalidCount++;
                    }
                }
                else
                {
                    invalidCount++;
                }
            }
            return invalidCount;
        }

        public ObservableCollection<IndicatorFunction> GetFunctionArrayAt(int index)
        {
            // index counts enabled groups only, and the match is checked after each group. With
            // [frozen, enabled, enabled], index 1 returns the third group's list. The method
            // returns null when there are not enough enabled groups.
            var j = -1;
            foreach (var gvm in groupVMs)
            {
                if (gvm.IsRuleEnabled)
                {
                    j++;
                }
                if (j == index)
                {
                    return gvm.Funcs;
                }
            }
            return null;
        }

        /// <summary>
        /// 设置组的集合时，刷新VM的集合，同时绑定指令
        /// </summary>
        /// <param name="funcArrays"></param>
        public void SetFunctionArrays(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays)
        {
            // Replacing the collection through GroupVMs notifies the view. Each new group view
            // model shares its inner list with funcArrays. A null argument leaves no groups.
            this.funcArrays = funcArrays;
            this.GroupVMs = new ObservableCollection<StrategyIndicatorGroupPartViewModel>();
            if (funcArrays != null)
            {
                for (var i = 0; i < funcArrays.Count; ++i)
                {
                    var funcArray = funcArrays[i];
                    // Only the first group starts active. Titles get a 1-based suffix only when
                    // there are several lists: title A with two lists gives A1 and A2, while a
                    // single list keeps plain A.
                    this.groupVMs.Add(new StrategyIndicatorGroupPartViewModel(
                        i == 0,
                        title + (funcArrays.Count > 1 ? (i + 1).ToString() : ""),
                        SetGroupActiveState,
                        SetGroupEnableState,
                        OnGroupCloseRequest,
                        OnCellAdded,
                        OnCellClosed,
                        OnCellChanged,
                        funcArray,
                        verifyIndicatorFunction
                    ));
                }
            }
        }

        /// <summary>
        /// 获得组的规则，返回结构为[[...], [...], ...]
        /// </summary>
        /// <returns></returns>
        public JToken GetRule()
        {
            // Frozen groups and empty groups are left out, so the result can have fewer entries
            // than funcArrays. The first function whose GetRuleJSON returns null ends the call
            // with a StrategyRuleException. The exception carries the raw group index i (frozen
            // groups counted), the rule index, this part's title and the function's error message.
            var rg = new JArray();
            for (var i = 0; i < funcArrays.Count; ++i)
            {
                if (groupVMs[i].IsRuleEnabled)
                {
                    var functions = funcArrays[i];
                    var single = new JArray();
                    for (var j = 0; j < functions.Count; ++j)
                    {
                        var func = functions[j];
                        var rule = func.GetRuleJSON();
                        if (rule == null)
                        {
                            throw new StrategyRuleException(i, j, title, func.GetRuleErrorMessage());
                        }
                        else
                        {
                            single.Add(rule);
                        }
                    }
                    if (single.Count > 0)
                    {
                        rg.Add(single);
                    }
                }
            }
            return rg;
        }

        /// <summary>
        /// 模糊选中的内容
        /// </summary>
        public void Blur()
        {
            // With every mark cleared, AddCell(func) finds no target group until one is activated
            // again.
            foreach (var gvm in groupVMs)
            {
                gvm.IsActive = false;
            }
        }

        #region 制定规则（不触发规则改变的事件）
        public void AddGroup(int groupIndex, StrategyIndicatorGroupPartViewModel gvm = null)
        {
            // When gvm is given, as in undo and redo, it is reinserted with its own function list.
            // Otherwise a new active, enabled group with an empty list is built. The new group
            // starts with the plain title, and OnRuleChanged renumbers all titles when GROUP_ADD
            // arrives.
            var newFuncArray = gvm == null ? new ObservableCollection<IndicatorFunction>() : gvm.Funcs;
            var newGroupVM = gvm ?? new StrategyIndicatorGroupPartViewModel(
                    true,
                    title,
                    SetGroupActiveState,
                    SetGroupEnableState,
                    OnGroupCloseRequest,
                    OnCellAdded,
                    OnCellClosed,
                    OnCellChanged,
                    newFuncArray,
                verifyIndicatorFunction);

            // 写入集合
            if (groupIndex < 0 || groupIndex > funcArrays.Count - 1)
            {
                // An index outside 0..Count-1 appends, which is how AddGroup() appends at Count.
                // The event still reports groupIndex as given, so a negative index is reported
                // even though the group went to the end.
                funcArrays.Add(newFuncArray);
                groupVMs.Add(newGroupVM);
            }
            else
            {
                funcArrays.Insert(groupIndex, newFuncArray);
                groupVMs.Insert(groupIndex, newGroupVM);
            }
            // Makes the new group the only active one, so AddCell(func) targets it next.
            SetGroupActiveState(newGroupVM);
            GroupAdded?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.GROUP_ADD, groupIndex, -1, newGroupVM));
        }

        /// <summary>
        /// Passing the current count reaches the append branch, and the event then reports the
        /// index the group actually took.
        /// </summary>
        public void AddGroup()
        {
            AddGroup(funcArrays.Count);
        }

        public void FreezeGroup(int groupIndex)
        {
            // Setting IsRuleEnabled to false also clears IsActive. The freeze is announced through
            // GroupRemoved with GROUP_FREEZE, so OnRuleChanged records it for undo but does not
            // renumber titles.
            FindGroup(groupIndex).IsRuleEnabled = false;
            GroupRemoved?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.GROUP_FREEZE, groupIndex, -1, FindGroup(groupIndex)));
        }

        public void UnfreezeGroup(int groupIndex)
        {
            // Unfreezing does not make the group active again. The change goes out through
            // GroupAdded with GROUP_UNFREEZE.
            FindGroup(groupIndex).IsRuleEnabled = true;
            GroupAdded?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.GROUP_UNFREEZE, groupIndex, -1, FindGroup(groupIndex)));
        }

        public void AddCell(IndicatorFunction func)
        {
            // Adds a clone of func to the first active group, at the end of its list. The event
            // carries the original func rather than the clone. With no groups, AddGroup first
            // creates one, which becomes active. With groups but none active, nothing is added and
            // no event fires.
            int atGroupIndex = -1, ruleIndex = -1;
            if (groupVMs.Count == 0)
            {
                AddGroup();
                atGroupIndex = 0;
                ruleIndex = 0;
            }
            for (var i = 0; i < groupVMs.Count; ++i)
            {
                var gvm = groupVMs[i];
                if (gvm.IsActive)
                {
                    gvm.AddFunction(func.Clone());
                    atGroupIndex = i;
                    ruleIndex = gvm.Funcs.Count - 1;
                    break;
                }
            }
            if (atGroupIndex > -1 && ruleIndex > -1 && CellAdded != null)
            {
                CellAdded.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_ADD, atGroupIndex, ruleIndex, func));
            }
        }

        public void AddCell(int groupIndex, int ruleIndex, IndicatorFunction func, bool isNotClone = true)
        {
            var gvm = groupVMs[groupIndex];
            // isNotClone defaults to true, so callers that omit it, such as paste and undo/redo,
            // insert the very object they pass.
            var added = isNotClone ? func : func.Clone();
            gvm.AddFunctionAt(ruleIndex, added);
            // The reported rule index is the position the function actually took in the list.
            CellAdded?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_ADD, groupIndex, gvm.Funcs.IndexOf(added), func));
        }

        public void AddCell(int groupIndex, IndicatorFunction func)
        {
            var gvm = groupVMs[groupIndex];
            // Always appends a clone. The event reports the last index together with the original
            // func.
            gvm.AddFunction(func.Clone());
            CellAdded?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_ADD, groupIndex, gvm.Funcs.Count - 1, func));
        }

        public void RemoveGroup(int groupIndex)
        {
            // The view model is captured before removal and carried in the event, so undoing
            // GROUP_REMOVE can reinsert the same object with its functions.
            var group = FindGroup(groupIndex);
            funcArrays.RemoveAt(groupIndex);
            groupVMs.RemoveAt(groupIndex);
            GroupRemoved?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.GROUP_REMOVE, groupIndex, -1, group));
        }

        public void RemoveCell(int groupIndex, int cellIndex)
        {
            // The function is fetched before removal so the RULE_REMOVE event, and undo through
            // it, can reinsert it at cellIndex.
            var removed = FindFunction(groupIndex, cellIndex);
            groupVMs[groupIndex].RemoveFunctionAt(cellIndex);
            CellRemoved?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_REMOVE, groupIndex, cellIndex, removed));
        }
        #endregion

        #region 系统行为
        private StrategyIndicatorGroupPartViewModel FindGroup(int groupIndex)
        {
            return groupVMs[groupIndex];
        }

        private int FindGroupIndex(StrategyIndicatorGroupPartViewModel sigpvm)
        {
            // Lookup by reference. Returns -1 when the view model is no longer in groupVMs.
            return groupVMs.IndexOf(sigpvm);
        }

        private IndicatorFunction FindFunction(int groupIndex, int ruleIndex)
        {
            return groupVMs[groupIndex].GetFunctionAt(ruleIndex);
        }

        /// <summary>
        /// 改变组激活状态的操作
        /// </summary>
        /// <param name="sigpvm"></param>
        private void SetGroupEnableState(StrategyIndicatorGroupPartViewModel sigpvm)
        {
            var groupIndex = FindGroupIndex(sigpvm);
            // Acts as a toggle based on the state when the command runs: an enabled group is
            // frozen and a frozen one is unfrozen.
            if (sigpvm.IsRuleEnabled)
            {
                FreezeGroup(groupIndex);
            }
            else
            {
                UnfreezeGroup(groupIndex);
            }
        }

        private void SetGroupActiveState(StrategyIndicatorGroupPartViewModel sigpvm)
        {
            // Frozen groups cannot be activated. Otherwise this group becomes active and every
            // other group is deactivated, leaving exactly one active group.
            if (!sigpvm.IsRuleEnabled)
            {
                return;
            }
            if (!sigpvm.IsActive)
            {
                sigpvm.IsActive = true;
            }
            foreach (var gvm in groupVMs)
            {
                if (gvm != sigpvm && gvm.IsActive)
                {
                    gvm.IsActive = false;
                }
            }
        }

        /// <summary>
        /// group关闭的操作
        /// </summary>
        /// <param name="groupIndex"></param>
        private void OnGroupCloseRequest(int groupIndex)
        {
            // Without handlers the group is removed at once. With handlers, a pre-event with no
            // Data is raised first, and removal is skipped if a handler set Handled.
            StrategyRuleChangedEventArgs e = null;
            if (BeforeGroupRemoved != null)
            {
                e = new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.GROUP_REMOVE, groupIndex, -1, null);
                BeforeGroupRemoved.Invoke(this, e);
            }
            if (e == null || !e.Handled)
            {
                RemoveGroup(groupIndex);
            }
        }

        private void OnGroupCloseRequest(StrategyIndicatorGroupPartViewModel sigpvm)
        {
            var groupIndex = FindGroupIndex(sigpvm);
            OnGroupCloseRequest(groupIndex);
        }

        /// <summary>
        /// cell添加的操作
        /// </summary>
        /// <param name="index"></param>
        /// <param name="func"></param>
        private void OnCellAdded(StrategyIndicatorGroupPartViewModel sigpvm, int index, IndicatorFunction func)
        {
            // A paste reaches this method with index equal to the group's count, so the function
            // is appended without being cloned.
            AddCell(FindGroupIndex(sigpvm), index, func);
        }

        /// <summary>
        /// cell关闭的操作
        /// </summary>
        /// <param name="index"></param>
        private void OnCellClosed(int groupIndex, int index, IndicatorFunction func)
        {
            // Only raises CellRemoved with RULE_REMOVE, which reaches OnRuleChanged and
            // undoHelper. This method does not itself take the function out of the group's list.
            StrategyRuleChangedEventArgs e = null;
            if (CellRemoved != null)
            {
                e = new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_REMOVE, groupIndex, index, func);
                CellRemoved.Invoke(this, e);
            }
        }

        private void OnCellClosed(StrategyIndicatorGroupPartViewModel sigpvm, int index, IndicatorFunction func)
        {
            var groupIndex = FindGroupIndex(sigpvm);
            OnCellClosed(groupIndex, index, func);
        }

        private void OnCellChanged(int groupIndex, int index, IndicatorFunction func)
        {
            // RULE_REPLACE reaches RuleChanged listeners but is not pushed for undo.
            CellChanged?.Invoke(this, new StrategyRuleChangedEventArgs(StrategyRuleChangedAction.RULE_REPLACE, groupIndex, index, func));
        }

        private void OnCellChanged(StrategyIndicatorGroupPartViewModel sigpvm, int index, IndicatorFunction func)
        {
            OnCellChanged(FindGroupIndex(sigpvm), index, func);
        }

        /// <summary>
        /// 发起规则改变后的响应机制
        /// </summary>
        private void OnRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            // Renumbering runs before RuleChanged, so listeners see the updated titles. It always
            // appends the 1-based number, so even a lone remaining group becomes its title
            // followed by 1.
            if (e.Action == StrategyRuleChangedAction.GROUP_ADD || e.Action == StrategyRuleChangedAction.GROUP_REMOVE)
            {
                for (var i = 0; i < groupVMs.Count; i++)
                {
                    groupVMs[i].Title = title + (i + 1);
                }
            }
            RuleChanged?.Invoke(sender, e);
            if (e.Action == StrategyRuleChangedAction.GROUP_ADD ||
                e.Action == StrategyRuleChangedAction.GROUP_REMOVE ||
                e.Action == StrategyRuleChangedAction.RULE_ADD ||
                e.Action == StrategyRuleChangedAction.RULE_REMOVE ||
                e.Action == StrategyRuleChangedAction.GROUP_FREEZE ||
                e.Action == StrategyRuleChangedAction.GROUP_UNFREEZE)
            {
                undoHelper.PushAction(e);
            }
        }
        #endregion

        #region 消息接收触发
        /// <summary>
        /// 根据标识触发响应
        /// </summary>
        /// <param name="key"></param>
        public void OnRecieveMessageByKey(string key)
        {
            switch (key)
            {
                case "undo":
                    // Undo applies the inverse of the recorded action. An added group or cell is
                    // removed, a removed one is reinserted from the event's Data at its recorded
                    // index, and freeze and unfreeze swap.
                    undoHelper.Undo(act =>
                    {
                        // IgnoreOnce is called on undoHelper before the replay. The replayed
                        // method raises its own change event, which reaches PushAction through
                        // OnRuleChanged.
                        undoHelper.IgnoreOnce();
                        switch (act.Action)
                        {
                            case StrategyRuleChangedAction.GROUP_ADD:
                                RemoveGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.GROUP_REMOVE:
                                AddGroup(act.GroupIndex, act.Data as StrategyIndicatorGroupPartViewModel);
                                break;
                            case StrategyRuleChangedAction.GROUP_FREEZE:
                                UnfreezeGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.GROUP_UNFREEZE:
                                FreezeGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.RULE_ADD:
                                RemoveCell(act.GroupIndex, act.RuleIndex);
                                break;
                            case StrategyRuleChangedAction.RULE_REMOVE:
                                // Reinserts the stored function object itself, not a clone.
                                // AddFunctionAt appends it if the recorded position is now past
                                // the end.
                                AddCell(act.GroupIndex, act.RuleIndex, act.Data as IndicatorFunction);
                                break;
                        }
                    });
                    break;
                case "redo":
                    // Redo reapplies the recorded action as it was. GROUP_ADD reinserts the group
                    // object stored in the event, so the redone group keeps its functions.
                    undoHelper.Redo(act =>
                    {
                        undoHelper.IgnoreOnce();
                        switch (act.Action)
                        {
                            case StrategyRuleChangedAction.GROUP_ADD:
                                AddGroup(act.GroupIndex, act.Data as StrategyIndicatorGroupPartViewModel);
                                break;
                            case StrategyRuleChangedAction.GROUP_REMOVE:
                                RemoveGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.GROUP_UNFREEZE:
                                UnfreezeGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.GROUP_FREEZE:
                                FreezeGroup(act.GroupIndex);
                                break;
                            case StrategyRuleChangedAction.RULE_ADD:
                                AddCell(act.GroupIndex, act.RuleIndex, act.Data as IndicatorFunction);
                                break;
                            case StrategyRuleChangedAction.RULE_REMOVE:
                                RemoveCell(act.GroupIndex, act.RuleIndex);
                                break;
                        }
                    });
                    break;
            }
        }
        #endregion
    }
}
