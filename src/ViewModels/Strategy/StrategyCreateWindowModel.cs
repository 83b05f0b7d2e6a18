/*
 * Backs the strategy editor window: it builds the toolbar buttons, picks an editor view model for
 * the strategy's edit type and kind, and routes every toolbar key through one command. Save,
 * save-as, publish and backtest each begin with GetRule, which asks the editor view model for the
 * rule JSON. When the rules are invalid, GetRule shows an alert and yields null, and the action
 * stops there. A hash code of the strategy is taken in Init and again after each successful save
 * or save-as. OnWindowClosing compares against that baseline to decide whether to ask before
 * closing. Saves and deletes announce themselves through messages keyed by
 * StrategyMainViewModel.Token.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Strategy.Common;
using quant.Views.Strategy;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
	class StrategyCreateWindowModel : ViewModelBase
	{
		/// <summary>
		/// Created once per process when the class is first used, so it differs between runs; the
		/// messages sent here use StrategyMainViewModel.Token instead.
		/// </summary>
		public static readonly Guid Token = Guid.NewGuid();

		/// <summary>
		/// Edit types form the contiguous range 1 to 3 that EnsureType checks; in Init every value
		/// other than graphic gets the Python editor view model.
		/// </summary>
		public const int EDITTYPE_GRAPHIC = 1;
		public const int EDITTYPE_FORMULA = 2;
		public const int EDITTYPE_PYTHON = 3;

		/// <summary>
		/// Throws for values outside 1..3, e.g. 0 or 4; the constructors shown do not call it, so
		/// checking an edit type is left to callers.
		/// </summary>
		public static void EnsureType(int type)
		{
			if (type < EDITTYPE_GRAPHIC || type > EDITTYPE_PYTHON)
			{
				throw new Exception("StrategyCreateWindowModel 类型错误，不存在类型: " + type);
			}
		}

		private Window window;
        public Window Window
        {
            get {
                return this.window;
            }
            set {
                this.window = value;
            }
        }

        /// <summary>
        /// Set when the undo/redo toolbar buttons synthesize Ctrl+Z or Ctrl+Y. The next undo_key or
        /// redo_key command clears it and is skipped, so that keystroke arriving as a shortcut is
        /// not applied a second time.
        /// </summary>
        private bool isIgnoreShortCut;
		/// <summary>
		/// Baseline for unsaved-change detection; when the current strategy hash code equals it,
		/// closing asks nothing.
		/// </summary>
		private int initStrategyHashCode;
		private int editType = EDITTYPE_GRAPHIC;
		private string title = "新建策略";
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
				this.NotifyPropertyChanged("Title");
			}
		}
		
		#region 导航按钮
		private List<NavButtonModel> topLeftNavButtons;
		public List<NavButtonModel> TopLeftNavButtons
		{
			get
			{
				return this.topLeftNavButtons;
			}
			set
			{
				this.topLeftNavButtons = value;
				this.NotifyPropertyChanged("TopLeftNavButtons");
			}
		}

		private List<NavButtonModel> topCenterNavButtons;
		public List<NavButtonModel> TopCenterNavButtons
		{
			get
			{
				return this.topCenterNavButtons;
			}
			set
			{
				this.topCenterNavButtons = value;
				this.NotifyPropertyChanged("TopCenterNavButtons");
			}
		}

		private List<NavButtonModel> topRightNavButtons;
		public List<NavButtonModel> TopRightNavButtons
		{
			get
			{
				return this.topRightNavButtons;
			}
			set
			{
				this.topRightNavButtons = value;
				this.NotifyPropertyChanged("TopRightNavButtons");
			}
		}

		public ICommand OnTopNavButtonClickCmd
		{
			get
			{
				// A new RelayCommand is built on every read. Keys come from the NavButtonModel
				// keys set in Init, plus undo_key, redo_key, copy and paste, which have no toolbar
				// button here.
				return new RelayCommand<string>((key) =>
				{
					switch (key)
					{
						case "new":
							StrategyCreateDialogModel createDialogVM = new StrategyCreateDialogModel();
							IDialogService createDialogService = new DialogService();
							createDialogService.ShowDialog<StrategyCreateDialog>(this, createDialogVM);
							break;

						case "save":
							// Null means GetRule has already shown the rule error, so nothing is
							// sent.
							var rule = this.GetRule();
							if (rule != null)
							{
								// A strategy saved before sends its id with the rule; a
								// never-saved one sends none, and its new id is read back from the
								// response below.
								if (!string.IsNullOrEmpty(this.strategy.StrategyId))
								{
									rule["id"] = this.strategy.StrategyId;
								}
								// The duration argument is int.MaxValue, and both callbacks below
								// show the next prompt, for success or for failure.
								this.promptViewModel.ShowLoading("正在保存", int.MaxValue);
								StrategyModel
									.SaveStrategy(rule, false)
									.Then((data) => {
										this.strategy.StrategyId = this.GetStrategyIdByJSON(data["strategy"]);
										this.promptViewModel.ShowSuccess("保存成功", 1000);
										this.SendDefaultNotificationMessageWithToken("refresh", "saved", StrategyMainViewModel.Token);
										// Resetting the baseline makes OnWindowClosing treat the
										// just-saved state as unchanged.
										this.initStrategyHashCode = this.strategy.GetHashCode();
									}, (error) => {
										this.promptViewModel.ShowAlert("保存失败", error, new List<string>() { "知道了" });
									});
							}
							break;

						case "save_as":
							Console.WriteLine("另存为");
							var ruleOfSaveAs = this.GetRule();
							if (ruleOfSaveAs != null)
							{
								// Indexing a JObject returns the value token, whose Parent is the
								// JProperty; removing that drops the whole key, so the save-as
								// rule carries neither id.
								if (ruleOfSaveAs["id"] != null)
								{
									ruleOfSaveAs["id"].Parent.Remove();
								}
								if (ruleOfSaveAs["strategy_id"] != null)
								{
									ruleOfSaveAs["strategy_id"].Parent.Remove();
								}
								StrategySaveAsDialogModel saveAsModel = new StrategySaveAsDialogModel(
									this.promptViewModel,
									ruleOfSaveAs,
									(data) => {
										this.strategy.StrategyId = this.GetStrategyIdByJSON(data["strategy"]);
										// Name and description are read from the response's
										// strategy object and pushed into the editor, replacing
										// what it showed before.
										this.strategyViewModel.SetNameAndDescription(JSONHelper.GetDataByName<string>(data["strategy"], "name"), JSONHelper.GetDataByName<string>(data["strategy"], "description"));
										this.SendDefaultNotificationMessageWithToken("refresh", "saved", StrategyMainViewModel.Token);
										this.initStrategyHashCode = this.strategy.GetHashCode();
									});

								IDialogService dialogService = new DialogService();
								dialogService.ShowDialog<StrategySaveAsDialog>(this, saveAsModel);
							}
							break;

						case "publish":
							Console.WriteLine("发布");
							var publishRule = this.GetRule();
							if (publishRule != null)
							{
								// GetRule runs here only as a validity check, since its JSON is
								// not passed on; publishing also needs an id from an earlier save.
								if (string.IsNullOrEmpty(this.strategy.StrategyId))
								{
									this.promptViewModel.ShowAlert("发布失败", "请先保存之后再发布", new List<string>() { "知道了" });
								}
								else
								{
									StrategyPublishSettingDialogModel publishModel = new StrategyPublishSettingDialogModel(
										StrategyPublishSettingDialogModel.PublishType.PUBLISH,
										this.promptViewModel,
										this.strategy.StrategyId,
										this.strategy.StrategyName,
										this.strategy.StrategyDescription,
										this.strategy.QCoin,
										this.strategy.Points,
										this.strategy.IsInvisible,
										() =>
										{
											this.SendDefaultNotificationMessageWithToken("refresh", "published", StrategyMainViewModel.Token);
										});
									IDialogService publishDialogService = new DialogService();
									publishDialogService.ShowDialog<StrategyPublishSettingDialog>(this, publishModel);
								}
							}
							break;
						case "delete":
							Console.WriteLine("删除");
							if (string.IsNullOrEmpty(this.strategy.StrategyId))
							{
								this.promptViewModel.ShowAlert("删除失败", "该策略尚未保存，无法删除", new List<string>() { "知道了" });
							}
							else
							{
								// Deletion needs both a saved id and a Yes in this confirmation
								// box.
								MessageBoxResult result = System.Windows.MessageBox.Show("确定删除此策略？此操作不可恢复。", "删除策略", MessageBoxButton.YesNo, MessageBoxImage.Warning);
								if (result == MessageBoxResult.Yes)
								{
									// Progress and errors go to the main window's prompt rather
									// than this window's; the window is closed only after the
									// remove call succeeds, and it stays open on failure.
									MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
									StrategyModel
										.RemoveStrategyById(this.strategy.StrategyId)
										.Then((data) => {
											this.SendDefaultNotificationMessageWithToken("refresh", "saved", StrategyMainViewModel.Token);
											MainViewModel.PromptVM.CloseToast();
											if (this.window != null)
                                            {
												this.window.Close();
                                            }
										}, (error) => {
											MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" });
										});
								}
							}
							break;

						case "undo":
							this.isIgnoreShortCut = true;
							// SendWait blocks until the keystroke is processed; the editor view
							// model then also receives the undo message directly.
							SendKeys.SendWait("^z");
							this.strategyViewModel.OnRecieveMessageByKey("undo");
							break;
						case "redo":
							this.isIgnoreShortCut = true;
							SendKeys.SendWait("^y");
							this.strategyViewModel.OnRecieveMessageByKey("redo");
							break;
						case "undo_key":
							// One-shot skip: a shortcut arriving right after a button-issued undo
							// only clears the flag.
							if (this.isIgnoreShortCut)
							{
								this.isIgnoreShortCut = false;
								return;
							}
							this.strategyViewModel.OnRecieveMessageByKey("undo");
							break;
						case "redo_key":
							if (this.isIgnoreShortCut)
							{
								this.isIgnoreShortCut = false;
								return;
							}
							this.strategyViewModel.OnRecieveMessageByKey("redo");
							break;

						case "copy":
							// Copy and paste only synthesize the shortcut, so the control that has
							// keyboard focus handles them.
							SendKeys.SendWait("^c");
							break;
						case "paste":
							SendKeys.SendWait("^v");
							break;

						case "backtest":
							Console.WriteLine("历史回溯");
							var backtestRule = this.GetRule();

							if (backtestRule != null)
							{
								// The same rule JToken is captured, so each confirmed range
								// overwrites temp, start_time and end_time on it before the
								// backtest window opens.
								var backtestModel 
									= new StrategyBacktestTimeDialogModel(
										this.promptViewModel,
										(startTime, endTime) =>
                                        {
											backtestRule["temp"] = true; // 不保存的回测
											backtestRule["start_time"] = startTime;
											backtestRule["end_time"] = endTime;
											StrategyBacktestWindowModel backtestWindowVM = new StrategyBacktestWindowModel(backtestRule);
											IDialogService dialogService1 = new DialogService();
											dialogService1.ShowDialog<StrategyBacktestWindow>(this, backtestWindowVM);
										});
								IDialogService backtestDialogService = new DialogService();
								backtestDialogService.ShowDialog<StrategyBacktestTimeDialog>(this, backtestModel);
							}
							break;
					}
				});
			}
		}
		#endregion

		/// <summary>
		/// Shared with the editor view model created in Init. Its hash code drives unsaved-change
		/// detection, and StrategyId is filled in after the first save.
		/// </summary>
		private StrategyData strategy;
		private StrategyViewModelBase strategyViewModel;
		public StrategyViewModelBase StrategyViewModel
		{
			get
			{
				return this.strategyViewModel;
			}
			set
			{
				this.strategyViewModel = value;
				this.NotifyPropertyChanged("StrategyViewModel");
			}
		}
		
		private PromptViewModel promptViewModel;
		public PromptViewModel PromptVM {
			get {
				return this.promptViewModel;
			}
		}

		/// <summary>
		/// Defaults to a signal strategy with graphic editing, the initial editType.
		/// </summary>
		public StrategyCreateWindowModel()
		{
			this.strategy = StrategyData.CreateStrategyByType("signal");
			this.Init();
		}

		/// <summary>
		/// isLimited adds a suffix to the title in Init; editType is stored as given.
		/// </summary>
		public StrategyCreateWindowModel(int editType, string strategyType, bool isLimited)
		{
			this.editType = editType;
			this.strategy = StrategyData.CreateStrategyByType(strategyType);
			this.strategy.IsLimited = isLimited;
			this.Init();
		}

		public StrategyCreateWindowModel(StrategyData strategy)
		{
			this.strategy = strategy;
			this.Init();
		}

		private void Init()
		{
			// Taken before any editor view model exists, so a freshly opened window starts with no
			// unsaved changes.
			this.initStrategyHashCode = this.strategy.GetHashCode();

			IndicatorLib.MarkIndicatorsToBeRefreshed();
			
			this.Title = "新建" + this.strategy.StrategyTypeName;
			if (this.strategy.IsLimited)
			{
				this.Title += "（受控）";
			}

			this.topLeftNavButtons = new List<NavButtonModel>();
			this.topCenterNavButtons = new List<NavButtonModel>();
			this.topRightNavButtons = new List<NavButtonModel>();

			// New, save, backtest and publish pass !IsPublished, so their flag is false for a
			// published strategy; save as, delete, undo and redo always pass true.
			this.topLeftNavButtons.Add(new NavButtonModel("new", "新建", "PlusSquareOutline", !this.strategy.IsPublished));
			this.topLeftNavButtons.Add(new NavButtonModel("save", "保存", "FloppyOutline", !this.strategy.IsPublished));
			this.topLeftNavButtons.Add(new NavButtonModel("save_as", "另存为", "Clone", true));
			this.topLeftNavButtons.Add(new NavButtonModel("delete", "删除", "TrashOutline", true));
			this.topCenterNavButtons.Add(new NavButtonModel("undo", "撤销", "Undo", true));
			this.topCenterNavButtons.Add(new NavButtonModel("redo", "重做", "Repeat", true));
			this.topRightNavButtons.Add(new NavButtonModel("backtest", "历史回溯", "History", !this.strategy.IsPublished));
			this.topRightNavButtons.Add(new NavButtonModel("publish", "发布", "Signout", !this.strategy.IsPublished));

			this.promptViewModel = new PromptViewModel();
			this.promptViewModel.OnVisibilityChange += (isVisible) =>
			{
				// do nothing
			};

			// Graphic editing maps StrategyType signal, round or smallcap to a view model. Formula
			// and Python edit types both get the Python view model, which, unlike the others, is
			// not handed this window model.
			if (this.editType == EDITTYPE_GRAPHIC)
			{
				switch (this.strategy.StrategyType)
				{
					case "signal":
						this.strategyViewModel = new StrategySignalTypeViewModel(this.strategy, this);
						break;
					case "round":
						this.strategyViewModel = new StrategyRoundTypeViewModel(this.strategy, this);
						break;
                    case "smallcap":
						this.strategyViewModel = new StrategySmallcapTypeViewModel(this.strategy, this);
						break;
				}
			}
			else
			{
				this.strategyViewModel = new StrategyPythonTypeViewModel(this.strategy);
			}
		}

		/// <summary>
		/// Only StrategyRuleException is caught. The alert turns zero-based indexes into one-based
		/// ones: GroupIndex 0 and RuleIndex 2 read as e.RuleType followed by 1, and the third rule.
		/// </summary>
		private JToken GetRule()
		{
			JToken rule = null;
			try
			{
				rule = this.strategyViewModel.GetRule();
			}
			catch (StrategyRuleException e)
			{
				this.promptViewModel.ShowAlert(
					"保存失败",
					"<span>" +
					"<span style=\"font-size:14;color:#666666\">规则中存在错误，无法保存。错误如下：</span>" +
					"\n错误描述：" +
					"<span style=\"color:#666666\">" + e.Message + "</span>" +
					"\n错误位置：" +
					"<span style=\"color:#666666\">" + e.RuleType + (e.GroupIndex + 1) + "，第" + (e.RuleIndex + 1) + "条规则。</span>" +
					"</span>"
				, new List<string>() { "知道了" });
			}
			return rule;
		}

		/// <summary>
		/// Prefers id over strategy_id and returns an empty string when both are missing or empty;
		/// StrategyId is then empty, and publish and delete still refuse to run.
		/// </summary>
		private string GetStrategyIdByJSON(JToken data)
        {
			if (!string.IsNullOrEmpty(JSONHelper.GetDataByName<string>(data, "id")))
			{
				return JSONHelper.GetDataByName<string>(data, "id");
			}
			else if (!string.IsNullOrEmpty(JSONHelper.GetDataByName<string>(data, "strategy_id")))
			{
				return JSONHelper.GetDataByName<string>(data, "strategy_id");
			}
			return "";
        }

		/// <summary>
		/// Closing goes ahead silently when the hash matches the baseline; otherwise a Yes/No box
		/// appears, and No sets Cancel to keep the window open.
		/// </summary>
		public void OnWindowClosing(object sender, CancelEventArgs e)
        {
			if (this.strategy.GetHashCode() == this.initStrategyHashCode)
            {
				return;
			}
			MessageBoxResult result = System.Windows.MessageBox.Show("您所做的修改还未保存，确定关闭页面？", "关闭窗口", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result == MessageBoxResult.No)
            {
				e.Cancel = true;
			}
		}
	}
}
