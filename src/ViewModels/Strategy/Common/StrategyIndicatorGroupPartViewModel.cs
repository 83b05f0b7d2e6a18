/*
 * Backs one group of indicator functions in the strategy editor. It holds the group's title, its
 * active and enabled flags and its function list, and hands every user command to a callback
 * supplied by the owner. The owner does the actual work. Clicking, freezing, closing, pasting, and
 * removing or changing a cell all report this instance back through those callbacks, and cell
 * actions also pass an index and a function. Pasting and opening the context menu both use a
 * clipboard reader that decodes the text into an indicator, looks it up and checks it with the
 * injected verifier before accepting it.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyIndicatorGroupPartViewModel : ViewModelBase
    {
        private bool isContextMenuOpen;                       // 菜单是否打开
        private bool isPastingEnabled = true;                 // 是否允许粘贴
        private bool isRuleEnabled = true;                    // 是否启用当前行
        private bool isActive;                                // 是否激活
        private string title;                                 // 组标题
        /// <summary>
        /// Callbacks from the owner. Each one is invoked with this instance through a
        /// null-conditional call, so a null callback makes its command do nothing.
        /// </summary>
        private Action<StrategyIndicatorGroupPartViewModel> clickAction;     // 激活的响应动作
        private Action<StrategyIndicatorGroupPartViewModel> enableAction;    // 是否冻结当前行的动作
        private Action<StrategyIndicatorGroupPartViewModel> closeAction;     // 删除的动作
        /// <summary>
        /// The int argument is the cell's position in Funcs. For a paste it is Funcs.Count, the
        /// append position.
        /// </summary>
        private Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellAddAction;  // 铺砌一个公式触发的动作
        private Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellCloseAction;// 关闭一个公式触发的动作
        private Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellChangeAction;// 变化一个公式触发的动作

        /// <summary>
        /// Kept by reference. The owner passes the same collection it stores for this group, so
        /// adding or removing here also changes the owner's data.
        /// </summary>
        private ObservableCollection<IndicatorFunction> funcs;                      // 函数列表
        // 验证指标函数的函数
        private Func<IndicatorFunction, bool> verifyIndicatorFunction;

        #region 绑定属性
        /// <summary>
        /// Setting this, whether to open or closed, raises no change notification of its own.
        /// Instead it re-reads the clipboard and sets IsPastingEnabled to whether the text there
        /// would pass the same decode, lookup and verification as a paste.
        /// </summary>
        public bool IsContextMenuOpen { get { return isContextMenuOpen; } set { isContextMenuOpen = value; GetIndicatorFunctionInClipboard().Then(data => IsPastingEnabled = true, error => IsPastingEnabled = false); } }

        public bool IsPastingEnabled { get { return isPastingEnabled; } set { isPastingEnabled = value; NotifyPropertyChanged("IsPastingEnabled"); } }

        public bool IsRuleEnabled
        {
            get
            {
                return isRuleEnabled;
            }
            set
            {
                isRuleEnabled = value;
                // Disabling a group also clears IsActive, so freezing a group drops its active
                // mark as well.
                if (!IsRuleEnabled)
                {
                    IsActive = false;
                }
                NotifyPropertyChanged("IsRuleEnabled");
            }
        }

        public bool IsActive { get { return isActive; } set { isActive = value; NotifyPropertyChanged("IsActive"); } }

        public string Title { get { return title; } set { title = value; NotifyPropertyChanged("Title"); } }

        public ObservableCollection<IndicatorFunction> Funcs { get { return funcs; } set { funcs = value; NotifyPropertyChanged("Funcs"); } }
        #endregion

        /// <summary>
        /// Fields are assigned directly, so construction raises no property change notifications.
        /// </summary>
        public StrategyIndicatorGroupPartViewModel(bool isActive, string title,
            Action<StrategyIndicatorGroupPartViewModel> clickAction,
            Action<StrategyIndicatorGroupPartViewModel> enableAction,
            Action<StrategyIndicatorGroupPartViewModel> closeAction,
            Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellAddAction,
            Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellCloseAction,
            Action<StrategyIndicatorGroupPartViewModel, int, IndicatorFunction> cellChangeAction,
            ObservableCollection<IndicatorFunction> funcs,
            Func<IndicatorFunction, bool> verifyIndicatorFunction)
        {
            this.isActive = isActive;
            this.title = title;
            this.clickAction = clickAction;
            this.enableAction = enableAction;
            this.closeAction = closeAction;
            this.cellAddAction = cellAddAction;
            this.cellCloseAction = cellCloseAction;
            this.cellChangeAction = cellChangeAction;
            this.funcs = funcs;
            this.verifyIndicatorFunction = verifyIndicatorFunction;
        }

        #region 命令
        public System.Windows.Input.ICommand RuleEnabledChangeCmd
        {
            get
            {
                // Each read of the property builds a new command object.
                return new RelayCommand(() =>
                {
                    enableAction?.Invoke(this);
                });
            }
        }

        public System.Windows.Input.ICommand ClickCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    clickAction?.Invoke(this);
                });
            }
        }

        public System.Windows.Input.ICommand CloseCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    closeAction?.Invoke(this);
                });
            }
        }

        public System.Windows.Input.ICommand CellCloseCmd
        {
            get
            {
                // The command parameter is a list. Item 0 is the cell index as a boxed int, cast
                // directly. Item 1 is the function; anything that is not an IndicatorFunction
                // reaches the callback as null.
                return new RelayCommand<List<object>>((data) =>
                {
                    cellCloseAction?.Invoke(this, (int)data[0], data[1] as IndicatorFunction);
                });
            }
        }

        public System.Windows.Input.ICommand CellChangeCmd
        {
            get
            {
                return new RelayCommand<List<object>>((data) =>
                {
                    cellChangeAction?.Invoke(this, (int)data[0], data[1] as IndicatorFunction);
                });
            }
        }

        public System.Windows.Input.ICommand PasteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The clipboard is read again at paste time rather than reusing the
                    // context-menu check. A rejected paste is only written to the console.
                    GetIndicatorFunctionInClipboard().Then(func =>
                    {
                        // Passing Funcs.Count asks the owner to append, because AddFunctionAt
                        // treats any index past the last item as an append.
                        cellAddAction?.Invoke(this, funcs.Count, func);
                    }, error =>
                    {
                        Console.WriteLine("粘贴失败：{0}", error);
                    });
                });
            }
        }
        #endregion

        #region 函数数组操作
        public void AddFunction(IndicatorFunction func)
        {
            funcs.Add(func);
        }

        public void AddFunctionAt(int index, IndicatorFunction func)
        {
            // Any index outside 0..Count-1 appends. With 3 functions, index 3 or -1 adds at the
            // end, while index 1 inserts before the current second item.
            if (index < 0 || index > funcs.Count - 1)
            {
                AddFunction(func);
            }
            else
            {
                funcs.Insert(index, func);
            }
        }

        public void RemoveFunctionAt(int index)
        {
            // There is no range check here or in GetFunctionAt, so an invalid index throws from
            // the collection.
            funcs.RemoveAt(index);
        }

        public IndicatorFunction GetFunctionAt(int index)
        {
            return funcs[index];
        }

        /// <summary>
        /// Resolves with the verified indicator, or rejects with a text reason. The reasons are an
        /// empty clipboard, failed verification, a lookup error, or any exception from decoding or
        /// parsing, passed as its full text.
        /// </summary>
        private Promise<IndicatorFunction, string> GetIndicatorFunctionInClipboard()
        {
            return new Promise<IndicatorFunction, string>((resolve, reject) =>
            {
                var ct = Clipboard.GetText();
                if (string.IsNullOrEmpty(ct))
                {
                    reject("公式为空");
                    return;
                }
                try
                {
                    // The clipboard text is decoded by StrategyData.DecodeCodeText and parsed as
                    // JSON. Only the rule id and the arguments are then used to fetch an indicator
                    // from IndicatorLib.
                    var function = new StrategyIndicatorData(JObject.Parse(StrategyData.DecodeCodeText(ct)));
                    IndicatorLib.GetIndicatorByIdAndArgs(function.RuleId.ToString(), function.Args).Then(data =>
                    {
                        // The verifier supplied by the owner decides whether this group accepts
                        // the fetched indicator.
                        if (verifyIndicatorFunction(data))
                        {
                            resolve(data);
                        }
                        else
                        {
                            reject("未通过指标验证");
                        }
                    }, error =>
                    {
                        reject(error);
                    });
                }
                catch (Exception e)
                {
                    reject(e.ToString());
                }
            });
        }
        #endregion
    }
}
