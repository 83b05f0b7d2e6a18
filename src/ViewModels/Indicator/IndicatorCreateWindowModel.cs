/*
 * Backs the window for creating or editing one indicator: every bound property reads and writes a
 * single IndicatorData, and the nav button commands pass that same object to IndicatorModel to
 * save, publish, modify or delete it, reacting in success and error callbacks. A hash snapshot of
 * the indicator is retaken after each successful save, save-as or modify, and OnWindowClosing
 * compares against it to decide whether to warn about unsaved edits. Parameter view models are
 * kept index-aligned with indicator.Params. A stock test is submitted, then polled on a repeating
 * timer until a result arrives, and the trigger times are drawn as chart markers through
 * WebViewController.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.Views.Indicator;
using SendKeys = System.Windows.Forms.SendKeys;

namespace quant.ViewModels.Indicator
{
	internal class IndicatorCreateWindowModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Edit type codes passed to IndicatorData; EnsureType accepts only values from
		/// EDITTYPE_FORMULA to EDITTYPE_PYTHON inclusive.
		/// </summary>
		public const int EDITTYPE_FORMULA = 1;
		public const int EDITTYPE_PYTHON = 2;
		/// <summary>
		/// Created once when the class is first used, so every instance shares the same value for
		/// the life of the process.
		/// </summary>
		public static readonly Guid Token = Guid.NewGuid();
		/// <summary>
		/// Set by the IndicatorPattern setter and never cleared, so a fresh form shows no pattern
		/// error until the user has edited the pattern at least once.
		/// </summary>
		private bool isPatternChanged;
		private bool isPatternPopUpVisible;

		/// <summary>
		/// Same gating role as isPatternChanged, for IsIndicatorFunctionNameInvalid.
		/// </summary>
		private bool isFunctionNameChanged;

		/// <summary>
		/// Same gating role as isPatternChanged, for IsIndicatorNameInvalid.
		/// </summary>
		private bool isNameChanged;

		/// <summary>
		/// The one model instance that all properties forward to and that the save, publish,
		/// modify, delete and test calls receive directly.
		/// </summary>
		private IndicatorData indicator;
		/// <summary>
		/// Baseline taken at construction and after each successful save, save-as or modify;
		/// OnWindowClosing treats a different current hash as unsaved changes.
		/// </summary>
		private int initIndicatorHashCode;

		/// <summary>
		/// Mirrors indicator.Params position for position; AddParam and RemoveParam always change
		/// both lists at the same index so SelectTestCase can build test values in parameter order.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<IndicatorParamViewModel> indicatorParams;
		/// <summary>
		/// Stays null until the TestCases getter first builds it from indicator.TestCases.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<IndicatorTestCaseViewModel> indicatorTestCases;
		/// <summary>
		/// Filled asynchronously by the GetAllIndicatorFunctions callback started in
		/// InitIndicatorWindowModel.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<IndicatorFunctionGroupViewModel> indicatorFunctionGroups;
		/// <summary>
		/// Created in InitIndicatorWindowModel; its visibility changes drive IsWebViewVisible.
		/// </summary>
		private PromptViewModel promptViewModel;

		private List<NavButtonModel> topCenterNavButtons;
		private List<NavButtonModel> topLeftNavButtons;
		private List<NavButtonModel> topRightNavButtons;

		private bool isTestCaseVisible = true;
		private bool isWebViewVisible = true;

		private string selectedParamForPattern;

		/// <summary>
		/// Holds at most one polling timer; StartTimer disposes any previous one before creating a
		/// new timer.
		/// </summary>
		private Timer timer;

		/// <summary>
		/// Assigned from outside; the test result callback in SelectTestCase dereferences it with
		/// no null check, so it has to be set before a test is submitted.
		/// </summary>
		public quant.Utils.WebViewHelper WebViewController;

		/// <summary>
		/// -1 means no test result yet, which the TriggerTimes getter shows as "--".
		/// </summary>
		private int triggerTimes = -1;

		/// <summary>
		/// Starts an empty formula-type indicator; the hash baseline is taken before
		/// InitIndicatorWindowModel, which builds buttons and prompts but does not touch the
		/// indicator.
		/// </summary>
		public IndicatorCreateWindowModel()
		{
			indicator = new IndicatorData(EDITTYPE_FORMULA);
			initIndicatorHashCode = indicator.GetHashCode();
			indicatorParams = new System.Collections.ObjectModel.ObservableCollection<IndicatorParamViewModel>();

			InitIndicatorWindowModel();
		}

		/// <summary>
		/// EnsureType runs first, so an out-of-range editType throws before any state is created.
		/// </summary>
		public IndicatorCreateWindowModel(int editType, bool isLimited)
		{
			EnsureType(editType);

			indicator = new IndicatorData(editType)
			            {
				            IsLimited = isLimited
			            };
			initIndicatorHashCode = indicator.GetHashCode();
			indicatorParams = new System.Collections.ObjectModel.ObservableCollection<IndicatorParamViewModel>();

			InitIndicatorWindowModel();
		}

		/// <summary>
		/// Wraps an existing indicator. The field is created before the loop because
		/// IndicatorParams returns that field; adding through the getter raises no change
		/// notifications, which is fine during construction.
		/// </summary>
		public IndicatorCreateWindowModel(IndicatorData indicator)
		{
			this.indicator = indicator;
			initIndicatorHashCode = indicator.GetHashCode();
			indicatorParams = new System.Collections.ObjectModel.ObservableCollection<IndicatorParamViewModel>();
			foreach (var param in indicator.Params)
				IndicatorParams.Add(new IndicatorParamViewModel(param));

			InitIndicatorWindowModel();
		}

		public PromptViewModel PromptViewModel => promptViewModel;

		public string Title => "新建指标公式";

		public Window ThisWindow { get; set; }

		/// <summary>
		/// Replacing a button list raises a change notification so the bound toolbar rebuilds.
		/// </summary>
		public List<NavButtonModel> TopLeftNavButtons
		{
			get { return topLeftNavButtons; }
			set
			{
				topLeftNavButtons = value;
				NotifyPropertyChanged(nameof(TopLeftNavButtons));
			}
		}

		public List<NavButtonModel> TopCenterNavButtons
		{
			get { return topCenterNavButtons; }
			set
			{
				topCenterNavButtons = value;
				NotifyPropertyChanged(nameof(TopLeftNavButtons));
			}
		}

		public List<NavButtonModel> TopRightNavButtons
		{
			get { return topRightNavButtons; }
			set
			{
				topRightNavButtons = value;
				NotifyPropertyChanged(nameof(TopLeftNavButtons));
			}
		}

		/// <summary>
		/// Setting the name also refreshes the two derived properties, whose values depend on both
		/// isNameChanged and the model's validation.
		/// </summary>
		public string IndicatorName
		{
			get { return indicator.Name; }
			set
			{
				isNameChanged = true;
				indicator.Name = value;
				NotifyPropertyChanged(nameof(IndicatorName));
				NotifyPropertyChanged(nameof(IsIndicatorNameInvalid));
				NotifyPropertyChanged(nameof(IndicatorNameTip));
			}
		}

		/// <summary>
		/// False until the first edit, then follows indicator.IsNameValid.
		/// </summary>
		public bool IsIndicatorNameInvalid => isNameChanged && !indicator.IsNameValid;
		public string IndicatorNameTip => indicator.NameInvalidMessage;

		/// <summary>
		/// The UI binds display names; GetTypeName and GetTypeByName convert between those names
		/// and the stored type value.
		/// </summary>
		public string IndicatorType
		{
			get { return quant.Models.IndicatorData.GetTypeName(indicator.Type); }
			set
			{
				indicator.Type = quant.Models.IndicatorData.GetTypeByName(value);
				NotifyPropertyChanged(nameof(IndicatorType));
			}
		}

		/// <summary>
		/// Built fresh on every read in GetTypeList order, so each entry is a name that
		/// GetTypeByName can map back.
		/// </summary>
		public List<string> IndicatorTypeList
		{
			get
			{
				var list = new List<string>();
				foreach (var type in quant.Models.IndicatorData.GetTypeList())
					list.Add(quant.Models.IndicatorData.GetTypeName(type));
				return list;
			}
		}

		/// <summary>
		/// Mirrors IndicatorName: marks the pattern as edited and refreshes its validity flag and
		/// tip.
		/// </summary>
		public string IndicatorPattern
		{
			get { return indicator.Pattern; }
			set
			{
				isPatternChanged = true;
				indicator.Pattern = value;
				NotifyPropertyChanged(nameof(IndicatorPattern));
				NotifyPropertyChanged(nameof(IsIndicatorPatternInvalid));
				NotifyPropertyChanged(nameof(IndicatorPatternTip));
			}
		}

		/// <summary>
		/// False until the first pattern edit, then follows indicator.IsPatternValid.
		/// </summary>
		public bool IsIndicatorPatternInvalid => isPatternChanged && !indicator.IsPatternValid;
		public string IndicatorPatternTip => indicator.PatternInvalidMessage;

		/// <summary>
		/// Mirrors IndicatorName for the function name field.
		/// </summary>
		public string IndicatorFunctionName
		{
			get { return indicator.FunctionName; }
			set
			{
				isFunctionNameChanged = true;
				indicator.FunctionName = value;
				NotifyPropertyChanged(nameof(IndicatorFunctionName));
				NotifyPropertyChanged(nameof(IsIndicatorFunctionNameInvalid));
				NotifyPropertyChanged(nameof(IndicatorFunctionNameTip));
			}
		}

		/// <summary>
		/// False until the first function-name edit, then follows indicator.IsFunctionNameValid.
		/// </summary>
		public bool IsIndicatorFunctionNameInvalid => isFunctionNameChanged && !indicator.IsFunctionNameValid;
		public string IndicatorFunctionNameTip => indicator.FunctionNameInvalidMessage;

		/// <summary>
		/// Displays the keyword list joined by "; ", or an empty string when the model holds no
		/// list.
		/// </summary>
		public string IndicatorKeywords
		{
			get
			{
				if (indicator.Keywords != null)
					return string.Join("; ", indicator.Keywords);
				return "";
			}
			set
			{
				// Runs of whitespace and full-width semicolons both become ";", then the text is
				// split and blank entries are dropped. Example: "ma  kdj；rsi" becomes "ma;kdj;rsi"
				// and the list [ma, kdj, rsi]; the getter then shows "ma; kdj; rsi", and feeding
				// that back gives "ma;;kdj;;rsi" with the empty pieces discarded, so the list
				// round-trips. A null value throws from Regex.Replace.
				var keywords = Regex.Replace(value, @"\s+", ";").Replace("；", ";").Split(new[] {";"}, StringSplitOptions.None);
				var list = new List<string>();
				if (keywords != null && keywords.Length > 0)
					foreach (var keyword in keywords)
						if (!string.IsNullOrWhiteSpace(keyword))
							list.Add(keyword);

				// The whole list is replaced on each set, so keywords removed from the text are
				// removed from the model.
				indicator.Keywords = list;
				NotifyPropertyChanged(nameof(IndicatorKeywords));
			}
		}

		/// <summary>
		/// Forwards to the model's Descriptoin member as named there.
		/// </summary>
		public string IndicatorDescription
		{
			get { return indicator.Descriptoin; }
			set
			{
				indicator.Descriptoin = value;
				NotifyPropertyChanged(nameof(IndicatorDescription));
			}
		}

		public string IndicatorFormula
		{
			get { return indicator.Formula; }
			set
			{
				indicator.Formula = value;
				NotifyPropertyChanged(nameof(IndicatorFormula));
			}
		}


		/// <summary>
		/// Reads the model's parameter list, not the view model collection, so it stays correct
		/// only while the two are kept aligned.
		/// </summary>
		public bool IsIndicatorParamsVisible => indicator.Params != null && indicator.Params.Count > 0;

		/// <summary>
		/// Replacing the collection does not touch indicator.Params; a caller must supply view
		/// models that match the model's parameters in order.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<IndicatorParamViewModel> IndicatorParams
		{
			get { return indicatorParams; }
			set
			{
				indicatorParams = value;
				NotifyPropertyChanged(nameof(IndicatorParams));
				NotifyPropertyChanged(nameof(IsIndicatorParamsVisible));
			}
		}

		/// <summary>
		/// Toggling also refreshes TestCaseHideIcon, whose arrow direction depends on this flag.
		/// </summary>
		public bool IsTestCaseVisible
		{
			get { return isTestCaseVisible; }
			set
			{
				isTestCaseVisible = value;
				NotifyPropertyChanged(nameof(IsTestCaseVisible));
				NotifyPropertyChanged(nameof(TestCaseHideIcon));
			}
		}

		/// <summary>
		/// The arrow points up while the panel is hidden and down while it is shown.
		/// </summary>
		public string TestCaseHideIcon
		{
			get
			{
				if (!isTestCaseVisible)
					return "AngleDoubleUp";
				return "AngleDoubleDown";
			}
		}

		public int CurrentTestCaseIndex { get; set; }

		/// <summary>
		/// Recomputed on every read from IndicatorTestCase.
		/// </summary>
		public List<string> TestCaseYearList => IndicatorTestCase.GetDefaultAvailableStringYears();

		/// <summary>
		/// Built lazily on first read from the model's test cases. Later changes to
		/// indicator.TestCases are not reflected here unless made through RandomTest, which updates
		/// both sides.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<IndicatorTestCaseViewModel> TestCases
		{
			get
			{
				if (indicatorTestCases == null)
				{
					indicatorTestCases = new System.Collections.ObjectModel.ObservableCollection<IndicatorTestCaseViewModel>();
					foreach (var testCase in indicator.TestCases)
						indicatorTestCases.Add(new IndicatorTestCaseViewModel(testCase));
				}

				return indicatorTestCases;
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<IndicatorFunctionGroupViewModel> IndicatorFunctionGroups
		{
			get { return indicatorFunctionGroups; }
			set
			{
				indicatorFunctionGroups = value;
				NotifyPropertyChanged(nameof(IndicatorFunctionGroups));
			}
		}

		/// <summary>
		/// Forwards to the model without a change notification; SelectTestCase writes
		/// indicator.ActiveTestCase directly.
		/// </summary>
		public int ActiveTestCaseIndex
		{
			get { return indicator.ActiveTestCase; }
			set
			{
				indicator.ActiveTestCase = value;
			}
		}

		/// <summary>
		/// The getter shows "--" for the -1 sentinel; the setter parses with int.Parse, so
		/// non-numeric text throws FormatException. The only shown caller passes a count.
		/// </summary>
		public string TriggerTimes
		{
			get
			{
				if (triggerTimes != -1)
					return triggerTimes.ToString();
				return "--";
			}
			set
			{
				triggerTimes = int.Parse(value);
				NotifyPropertyChanged(nameof(TriggerTimes));
			}
		}

		/// <summary>
		/// Computed from the view model collection; the setter ignores its value and only raises a
		/// change notification.
		/// </summary>
		public bool HasParams
		{
			get { return indicatorParams != null && indicatorParams.Count > 0; }
			set { NotifyPropertyChanged(nameof(HasParams)); }
		}

		public bool IsPatternPopUpVisible
		{
			get { return isPatternPopUpVisible; }
			set
			{
				isPatternPopUpVisible = value;
				NotifyPropertyChanged(nameof(IsPatternPopUpVisible));
			}
		}

		/// <summary>
		/// One entry per parameter: its name, or, when the name is empty, a placeholder prefix
		/// followed by its 1-based position, e.g. params ["", "N"] give [placeholder1, "N"].
		/// Returns null rather than an empty list when there are no parameters.
		/// </summary>
		public List<string> PatternPopUpList
		{
			get
			{
				if (indicator.Params != null && indicator.Params.Count > 0)
				{
					var list = new List<string>();
					for (int i = 0, l = indicator.Params.Count; i < l; i++)
					{
						var param = indicator.Params[i];
						if (string.IsNullOrEmpty(param.Name))
							list.Add("未命名参数" + (i + 1));
						else
							list.Add(param.Name);
					}

					return list;
				}

				return null;
			}
		}

		/// <summary>
		/// Choosing a parameter also closes the popup before the selection is announced.
		/// </summary>
		public string SelectedParamForPattern
		{
			get { return selectedParamForPattern; }
			set
			{
				selectedParamForPattern = value;
				IsPatternPopUpVisible = false;
				NotifyPropertyChanged(nameof(SelectedParamForPattern));
			}
		}

		/// <summary>
		/// Driven by the prompt's OnVisibilityChange handler, so the web view is hidden whenever a
		/// prompt is shown.
		/// </summary>
		public bool IsWebViewVisible
		{
			get { return isWebViewVisible; }
			set
			{
				isWebViewVisible = value;
				NotifyPropertyChanged(nameof(IsWebViewVisible));
			}
		}


		/// <summary>
		/// A new command object is created on each read. The key is the NavButtonModel key assigned
		/// in InitIndicatorWindowModel; an unrecognized key matches no case and does nothing.
		/// </summary>
		public ICommand OnTopNavButtonClickCmd
		{
			get
			{
				return new RelayCommand<string>(key =>
				                                {
					                                switch (key)
					                                {
						                                case "new":
							                                // Opens the create dialog with this view model as
							                                // owner; the current indicator is left as it is.
							                                var dialogViewModel = new IndicatorCreateDialogModel();
							                                var dialogService = new DialogService();

							                                dialogService.ShowDialog<IndicatorCreateDialog>(this, dialogViewModel);
							                                break;
						                                case "modify":
							                                // The modify button exists only for AUTO_REJECTED
							                                // indicators (see InitIndicatorWindowModel).
							                                // Validation runs locally before anything is sent.
							                                if (indicator.IsValid)
							                                {
								                                // A loading prompt with an int.MaxValue duration
								                                // stays up until the success or alert prompt
								                                // replaces it.
								                                promptViewModel.ShowLoading("修改提交中", int.MaxValue);
								                                IndicatorModel.UpdatePublishedIndicator(indicator,
								                                                                        () =>
								                                                                        {
									                                                                        // A successful modify counts as saved, so the
									                                                                        // baseline is retaken and closing the window no
									                                                                        // longer warns.
									                                                                        initIndicatorHashCode = indicator.GetHashCode();
									                                                                        EnableNavButtonByKey("publish", true);
									                                                                        SendDefaultNotificationMessageWithToken("refresh", "published", IndicatorMainViewModel.Token);
									                                                                        // The detail refresh for this indicator's ID is sent
									                                                                        // 500 ms after the published-list refresh, so it
									                                                                        // always arrives after that refresh.
									                                                                        TimerHelper.SetTimeout(() =>
									                                                                                               {
										                                                                                               SendDefaultNotificationMessageWithToken("refresh_detail", new JObject
									                                                                                                                                                                                 {
										                                                                                                                                                                                 {"tab", "published"},
										                                                                                                                                                                                 {
											                                                                                                                                                                                 "id",
											                                                                                                                                                                                 indicator.IndicatorID.ToString()
										                                                                                                                                                                                 }
									                                                                                                                                                                                 }, IndicatorMainViewModel.Token);
									                                                                                               }, 500);
									                                                                        promptViewModel.ShowSuccess("", 1000);
								                                                                        },
								                                                                        error => { promptViewModel.ShowAlert("修改失败", error, new List<string> {"知道了"}); });
							                                }
							                                else
							                                {
								                                promptViewModel.ShowAlert("修改失败", indicator.InvalidMessage, new List<string> {"知道了"});
							                                }

							                                break;
						                                case "save":
							                                if (indicator.IsValid)
							                                {
								                                promptViewModel.ShowLoading("正在保存", int.MaxValue);
								                                // The success callback receives the stored ID and
								                                // records it, so a later delete or save addresses
								                                // this record.
								                                IndicatorModel.SaveIndicator(indicator,
								                                                             id =>
								                                                             {
									                                                             indicator.IndicatorID = id;
									                                                             // A saved copy counts as unpublished, and the
									                                                             // baseline is retaken so closing does not warn.
									                                                             indicator.IsPublished = false;
									                                                             initIndicatorHashCode = indicator.GetHashCode();
									                                                             SendDefaultNotificationMessageWithToken("refresh", "saved", IndicatorMainViewModel.Token);
									                                                             promptViewModel.ShowSuccess("", 1000);
								                                                             },
								                                                             error => { promptViewModel.ShowAlert("保存失败", error, new List<string> {"知道了"}); });
							                                }
							                                else
							                                {
								                                promptViewModel.ShowAlert("保存失败", indicator.InvalidMessage, new List<string> {"知道了"});
							                                }

							                                break;
						                                case "save_as":
							                                if (indicator.IsValid)
							                                {
								                                // The dialog returns the new name through this
								                                // callback, and saving happens only once a name is
								                                // supplied.
								                                var saveAsDialogModel = new IndicatorSaveAsDialogModel(indicator,
								                                                                                       name =>
								                                                                                       {
									                                                                                       promptViewModel.ShowLoading("正在保存", int.MaxValue);
									                                                                                       // ID and name are kept so a failed save can restore
									                                                                                       // them; ID 0 is the same value that delete treats as
									                                                                                       // never saved.
									                                                                                       var lastId = indicator.IndicatorID;
									                                                                                       var lastName = indicator.Name;
									                                                                                       indicator.IndicatorID = 0;
									                                                                                       indicator.Name = name;
									                                                                                       IndicatorModel.SaveIndicator(indicator,
									                                                                                                                    id =>
									                                                                                                                    {
										                                                                                                                    // Going through the IndicatorName setter updates the
										                                                                                                                    // bound field and its validation state as well as
										                                                                                                                    // the model.
										                                                                                                                    IndicatorName = name;
										                                                                                                                    indicator.IndicatorID = id;
										                                                                                                                    indicator.IsPublished = false;
										                                                                                                                    initIndicatorHashCode = indicator.GetHashCode();
										                                                                                                                    // The new copy is unpublished, so save and publish
										                                                                                                                    // are enabled again. In the AUTO_REJECTED layout
										                                                                                                                    // there is no save button, and enabling it is a
										                                                                                                                    // no-op.
										                                                                                                                    EnableNavButtonByKey("save", true);
										                                                                                                                    EnableNavButtonByKey("publish", true);
										                                                                                                                    SendDefaultNotificationMessageWithToken("refresh", "saved", IndicatorMainViewModel.Token);
										                                                                                                                    promptViewModel.ShowSuccess("", 1000);
									                                                                                                                    },
									                                                                                                                    error =>
									                                                                                                                    {
										                                                                                                                    // Restores the original identity so the window still
										                                                                                                                    // refers to the record it was editing.
										                                                                                                                    indicator.IndicatorID = lastId;
										                                                                                                                    indicator.Name = lastName;
										                                                                                                                    promptViewModel.ShowAlert("保存失败", error, new List<string> {"知道了"});
									                                                                                                                    });
								                                                                                       });
								                                // Reuses the dialogService variable declared in the
								                                // "new" case; C# switch sections share one scope,
								                                // and it is assigned here before use.
								                                dialogService = new DialogService();
								                                dialogService.ShowDialog<IndicatorSaveAsDialog>(this, saveAsDialogModel);
							                                }
							                                else
							                                {
								                                promptViewModel.ShowAlert("保存失败", indicator.InvalidMessage, new List<string> {"知道了"});
							                                }

							                                break;
						                                case "publish":
							                                // The checks run in this order: already published
							                                // (unless auto-rejected), model validity, test case
							                                // validity, then user confirmation. An AUTO_REJECTED
							                                // indicator that is marked published passes the
							                                // first check, so it can be published again.
							                                if (indicator.IsPublished && indicator.State != IndicatorState.AUTO_REJECTED)
							                                {
								                                MessageBox.Show("该指标已经发布，无需再次发布。如果需要修改，请先点击“另存为”储存为一个新的指标后再发布。", "发布失败", MessageBoxButton.OK);
								                                break;
							                                }

							                                if (!indicator.IsValid)
							                                {
								                                promptViewModel.ShowAlert("发布失败", indicator.InvalidMessage, new List<string> {"知道了"});
								                                break;
							                                }

							                                if (!indicator.IsTestCaseValid)
							                                {
								                                promptViewModel.ShowAlert("发布失败", indicator.TestCaseInvalidMessage, new List<string> {"知道了"});
								                                break;
							                                }

							                                // The confirmation text differs for auto-rejected
							                                // indicators; any answer other than Yes skips
							                                // publishing.
							                                if (MessageBox.Show(indicator.State == IndicatorState.AUTO_REJECTED
								                                                    ? "发布后系统会自动进行发布测试，会在5分钟左右完成，期间将不能修改此指标。 如果您确定已经修改了所有的错误，点击“是”重新发布指标。"
								                                                    : "发布的指标可以在策略，选股器中使用",
							                                                    "确认发布", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
							                                {
								                                promptViewModel.ShowLoading("发布中", int.MaxValue);
								                                // The publish request carries name, description,
								                                // QCoin, test cases and the type's display name, not
								                                // its numeric value.
								                                IndicatorModel.PublishIndicator(indicator, new IndicatorPublishParams
								                                                                           {
									                                                                           Name = indicator.Name,
									                                                                           Description = indicator.Descriptoin,
									                                                                           QCoin = indicator.QCoin,
									                                                                           TestCases = indicator.TestCases,
									                                                                           Type = quant.Models.IndicatorData.GetTypeName(indicator.Type),
								                                                                           },
								                                                                () =>
								                                                                {
									                                                                // A republished rejected indicator moves locally to
									                                                                // AUTO_PENDING, and modify and publish are disabled.
									                                                                // For other states this callback changes neither the
									                                                                // buttons nor IsPublished.
									                                                                if (indicator.State == IndicatorState.AUTO_REJECTED)
									                                                                {
										                                                                indicator.State = IndicatorState.AUTO_PENDING;
										                                                                EnableNavButtonByKey("modify", false);
										                                                                EnableNavButtonByKey("publish", false);
									                                                                }

									                                                                SendDefaultNotificationMessageWithToken("refresh", "published", IndicatorMainViewModel.Token);
									                                                                promptViewModel.ShowSuccess("", 1000);
								                                                                },
								                                                                error => { promptViewModel.ShowAlert("发布失败", error, new List<string> {"知道了"}); });
							                                }

							                                break;
						                                case "delete":
							                                // An ID of 0 means the indicator was never saved, so
							                                // there is nothing on the server to remove.
							                                if (indicator.IndicatorID != 0)
							                                {
								                                if (MessageBox.Show("确定删除此指标公式？此操作不可恢复。", "删除指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
								                                {
									                                promptViewModel.ShowLoading("删除中", int.MaxValue);
									                                IndicatorModel.RemoveIndicatorById(indicator.IndicatorID,
									                                                                   () =>
									                                                                   {
										                                                                   // After deletion, the main view's current tab is
										                                                                   // refreshed and the window closes; ThisWindow may be
										                                                                   // null, in which case the window stays open.
										                                                                   SendDefaultNotificationMessageWithToken("refresh", "current", IndicatorMainViewModel.Token);
										                                                                   promptViewModel.ShowSuccess("", 1000);
										                                                                   ThisWindow?.Close();
									                                                                   },
									                                                                   error => { promptViewModel.ShowAlert("删除失败", error, new List<string> {"知道了"}); });
								                                }
							                                }
							                                else
							                                {
								                                promptViewModel.ShowAlert("删除失败", "当前指标公式还未保存，不需要删除。", new List<string> {"知道了"});
							                                }

							                                break;
						                                case "undo":
							                                // Edit actions are emulated as keystrokes in
							                                // SendKeys notation (^ is Ctrl) and go to whichever
							                                // control has keyboard focus.
							                                SendKeys.SendWait("^z");
							                                break;
						                                case "redo":
							                                SendKeys.SendWait("^y");
							                                break;
						                                case "copy":
							                                SendKeys.SendWait("^c");
							                                break;
						                                case "paste":
							                                SendKeys.SendWait("^v");
							                                break;
						                                case "random_test":
							                                // The test window needs a formula and valid
							                                // parameters; it opens non-modally and is given this
							                                // indicator.
							                                if (string.IsNullOrEmpty(indicator.Formula))
							                                {
								                                promptViewModel.ShowAlert("测试失败", "请输入公式", new List<string> {"知道了"});
							                                }
							                                else if (!indicator.IsParamsVaild)
							                                {
								                                promptViewModel.ShowAlert("测试失败", indicator.ParamsInvaildMessage, new List<string> {"知道了"});
							                                }
							                                else
							                                {
								                                var indicatorTestWindow = new IndicatorTestWindow();
								                                var indicatorTestWindowModel = new IndicatorTestWindowModel(indicator);
								                                indicatorTestWindow.DataContext = indicatorTestWindowModel;
								                                indicatorTestWindow.Show();
							                                }

							                                break;
					                                }
				                                });
			}
		}

		/// <summary>
		/// Cuts by sending Ctrl+X to the focused control, the same keystroke approach as the nav
		/// edit buttons.
		/// </summary>
		public ICommand CutCmd
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        SendKeys.SendWait("^x");
				                        });
			}
		}

		public ICommand CopyCmd
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        SendKeys.SendWait("^c");
				                        });
			}
		}

		public ICommand PasteCmd
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        SendKeys.SendWait("^v");
				                        });
			}
		}

		/// <summary>
		/// Only opens the parameter popup; picking an entry goes through SelectParamToPatternCmd.
		/// </summary>
		public ICommand AddParamToPatternCmd
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        IsPatternPopUpVisible = true;
				                        });
			}
		}

		/// <summary>
		/// Routes through SelectedParamForPattern, whose setter also closes the popup.
		/// </summary>
		public ICommand SelectParamToPatternCmd
		{
			get
			{
				return new RelayCommand<string>(name =>
				                                {
					                                SelectedParamForPattern = name;
				                                });
			}
		}

		public ICommand AddParamCmd
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        AddParam();
				                        });
			}
		}

		/// <summary>
		/// Passes the clicked view model; RemoveParam treats null as "remove the last parameter".
		/// </summary>
		public ICommand RemoveParamCmd
		{
			get
			{
				return new RelayCommand<IndicatorParamViewModel>(param =>
				                                                 {
					                                                 RemoveParam(param);
				                                                 });
			}
		}

		/// <summary>
		/// Replaces every test case with a random one in both the view model and
		/// indicator.TestCases, at the position found by IndexOf. It iterates the lazily built
		/// collection, so TestCases must have been read at least once before this runs.
		/// </summary>
		public ICommand RandomTest
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        foreach (var testCaseViewModel in indicatorTestCases)
					                        {
						                        var testCase = IndicatorTestCaseViewModel.GetRandomTestCase();
						                        testCaseViewModel.TestCase = testCase;
						                        indicator.TestCases[indicatorTestCases.IndexOf(testCaseViewModel)] = testCase;
					                        }
				                        });
			}
		}

		public ICommand SwitchTestCase
		{
			get
			{
				return new RelayCommand(() =>
				                        {
					                        IsTestCaseVisible = !IsTestCaseVisible;
				                        });
			}
		}

		/// <summary>
		/// The bound index arrives as a string and is converted with Convert.ToInt32. The active
		/// test case is stored before validation, so it changes even when the test is then refused.
		/// </summary>
		public ICommand SelectTestCase
		{
			get
			{
				return new RelayCommand<string>(index =>
				                                {
					                                indicator.ActiveTestCase = Convert.ToInt32(index);

					                                // The first parameter with an invalid test value
					                                // raises an alert and stops the test before anything
					                                // is submitted.
					                                if (indicatorParams != null && indicatorParams.Count > 0)
						                                foreach (var param in indicatorParams)
							                                if (param.IsTestValueInvalid)
							                                {
								                                promptViewModel.ShowAlert("测试失败", param.TestValueTip, new List<string> {"知道了"});
								                                return;
							                                }

					                                promptViewModel.ShowLoading("测试提交中", int.MaxValue);
					                                var testValues = new List<double>();
					                                // Empty test values fall back to the default and are
					                                // written back to the view model, so the form shows
					                                // the values actually used. The list follows
					                                // indicatorParams order, which matches
					                                // indicator.Params.
					                                if (indicatorParams != null && indicatorParams.Count > 0)
						                                foreach (var param in indicatorParams)
						                                {
							                                if (string.IsNullOrEmpty(param.TestValue))
								                                param.TestValue = param.DefaultValue;
							                                testValues.Add(param.TestValueDouble);
						                                }

					                                IndicatorModel.SubmitIndicatorTest(indicator, testValues,
					                                                                   testId =>
					                                                                   {
						                                                                   Console.WriteLine("success: test_id: {0}", testId);
						                                                                   // After submission the result is polled every 500 ms
						                                                                   // until a success or error callback stops the timer.
						                                                                   StartTimer(500,
						                                                                              () =>
						                                                                              {
							                                                                              IndicatorModel.GetTestResultByTestID(testId,
							                                                                                                                   data =>
							                                                                                                                   {
								                                                                                                                   StopTimer();
								                                                                                                                   promptViewModel.ShowSuccess("", 1000);
								                                                                                                                   var ts = new List<string>();
								                                                                                                                   // Each returned ISO time is converted to Unix time,
								                                                                                                                   // and the count becomes the displayed trigger total.
								                                                                                                                   foreach (var time in data)
									                                                                                                                   ts.Add(DateTimeHelper.ConvertISOStringToUnixTime(time).ToString());
								                                                                                                                   TriggerTimes = ts.Count.ToString();
								                                                                                                                   if (ts.Count > 0)
								                                                                                                                   {
									                                                                                                                   // Join produces one marker per time, with every
									                                                                                                                   // marker labelled 'B' except the last, which is 'S'.
									                                                                                                                   // Example: times 10, 20, 30 give
									                                                                                                                   // [{time:10,label:'B'},{time:20,label:'B'},{time:30,label:'S'}];
									                                                                                                                   // a single time gives [{time:10,label:'S'}].
									                                                                                                                   var markers = "[{time:" + string.Join(",label:'B'},{time:", ts) + ",label:'S'}]";
									                                                                                                                   // Calls setChart in the page with the active test
									                                                                                                                   // case's symbol in double quotes, its start and end
									                                                                                                                   // times inserted unquoted, and the marker array.
									                                                                                                                   WebViewController.EvalJSWithoutResult("setChart(\"" + indicator.TestCases[indicator.ActiveTestCase].Symbol +
									                                                                                                                                                         "\"," +
									                                                                                                                                                         indicator.TestCases[indicator.ActiveTestCase].StartTime +
									                                                                                                                                                         "," +
									                                                                                                                                                         indicator.TestCases[indicator.ActiveTestCase].EndTime +
									                                                                                                                                                         "," +
									                                                                                                                                                         markers +
									                                                                                                                                                         ")");
								                                                                                                                   }
								                                                                                                                   else
								                                                                                                                   {
									                                                                                                                   // With no trigger times, the chart is drawn for the
									                                                                                                                   // test case's range without markers.
									                                                                                                                   WebViewController.EvalJSWithoutResult("setChart(\"" + indicator.TestCases[indicator.ActiveTestCase].Symbol +
									                                                                                                                                                         "\"," +
									                                                                                                                                                         indicator.TestCases[indicator.ActiveTestCase].StartTime +
									                                                                                                                                                         "," +
									                                                                                                                                                         indicator.TestCases[indicator.ActiveTestCase].EndTime +
									                                                                                                                                                         ")");
								                                                                                                                   }
							                                                                                                                   }, error =>
							                                                                                                                   {
								                                                                                                                   StopTimer();
								                                                                                                                   promptViewModel.ShowAlert("计算出错", error, new List<string> {"知道了"});
							                                                                                                                   });
						                                                                              });
					                                                                   }, errorMessage => { promptViewModel.ShowFail(errorMessage, 1000); });
				                                });
			}
		}

		/// <summary>
		/// Shared setup for all constructors; it must run after the indicator field is set because
		/// the button layout reads its state and publication flag.
		/// </summary>
		private void InitIndicatorWindowModel()
		{
			PropertyChanged += OnPropertyChange;


			topLeftNavButtons = new List<NavButtonModel>();
			topCenterNavButtons = new List<NavButtonModel>();
			topRightNavButtons = new List<NavButtonModel>();

			topLeftNavButtons.Add(new NavButtonModel("new", "新建", "PlusSquareOutline"));
			// An AUTO_REJECTED indicator gets a modify button in place of save, so the two keys
			// are never present together.
			if (indicator.State == IndicatorState.AUTO_REJECTED)
				topLeftNavButtons.Add(new NavButtonModel("modify", "修改", "FloppyOutline"));
			else
				topLeftNavButtons.Add(new NavButtonModel("save", "保存", "FloppyOutline", !indicator.IsPublished));
			topLeftNavButtons.Add(new NavButtonModel("save_as", "另存为", "Clone"));
			topLeftNavButtons.Add(new NavButtonModel("delete", "删除", "TrashOutline"));

			topCenterNavButtons.Add(new NavButtonModel("undo", "撤销", "Undo"));
			topCenterNavButtons.Add(new NavButtonModel("redo", "重做", "Repeat"));
			topCenterNavButtons.Add(new NavButtonModel("copy", "复制", "Copy"));
			topCenterNavButtons.Add(new NavButtonModel("paste", "粘贴", "Clipboard"));

			topRightNavButtons.Add(new NavButtonModel("random_test", "个股测试", "CheckCircleOutline"));
			// Publish also receives !IsPublished; the publish command still checks the published
			// state itself.
			topRightNavButtons.Add(new NavButtonModel("publish", "发布", "Signout", !indicator.IsPublished));

			// The function groups load asynchronously and replace the collection through its
			// setter so the view is notified; no error callback is given.
			IndicatorModel.GetAllIndicatorFunctions(groups =>
			                                        {
				                                        var groupViewModels = new System.Collections.ObjectModel.ObservableCollection<IndicatorFunctionGroupViewModel>();
				                                        foreach (var group in groups)
					                                        groupViewModels.Add(new IndicatorFunctionGroupViewModel(group));
				                                        IndicatorFunctionGroups = groupViewModels;
			                                        }, null);

			promptViewModel = new PromptViewModel();
			// Hides the web view whenever a prompt becomes visible and shows it again when the
			// prompt hides.
			promptViewModel.OnVisibilityChange += isVisible =>
			                                      {
				                                      IsWebViewVisible = !isVisible;
			                                      };
		}

		/// <summary>
		/// Searches the left, center and right lists in that order and returns the first button
		/// whose key matches, or null when none does.
		/// </summary>
		private NavButtonModel GetNavButtonByKey(string key)
		{
			foreach (var button in topLeftNavButtons)
				if (button.Key.Equals(key))
					return button;

			foreach (var button in topCenterNavButtons)
				if (button.Key.Equals(key))
					return button;

			foreach (var button in topRightNavButtons)
				if (button.Key.Equals(key))
					return button;

			return null;
		}

		/// <summary>
		/// An unknown or absent key is ignored, e.g. "save" in the AUTO_REJECTED layout.
		/// </summary>
		private void EnableNavButtonByKey(string key, bool isEnabled)
		{
			var button = GetNavButtonByKey(key);
			if (button != null) button.IsEnabled = isEnabled;
		}

		/// <summary>
		/// Wraps the given parameter, or makes a default named "P" plus the current count, so the
		/// first two defaults are P0 and P1. Names come from the count, not existing names:
		/// removing P0 from [P0, P1] and adding again gives a second P1.
		/// </summary>
		private void AddParam(IndicatorParam ip = null)
		{
			var p = ip;
			if (ip == null)
				p = new IndicatorParam(2, "P" + indicator.Params.Count);
			var vm = new IndicatorParamViewModel(p);
			// Renaming this parameter refreshes the pattern popup, whose entries show parameter
			// names.
			vm.PropertyChanged += (sender, e) =>
			                      {
				                      if (e.PropertyName.Equals("Name"))
					                      NotifyPropertyChanged(nameof(PatternPopUpList));
			                      };
			// Appends to both lists in the same order to keep them index-aligned.
			indicator.Params.Add(p);
			indicatorParams.Add(vm);
			NotifyPropertyChanged(nameof(IsIndicatorParamsVisible));
			NotifyPropertyChanged(nameof(HasParams));
			NotifyPropertyChanged(nameof(PatternPopUpList));
		}

		/// <summary>
		/// With null and at least one parameter, the last entry of both lists is removed. Otherwise
		/// the view model is located by reference and removed at that index from both lists; if it
		/// is not found, nothing changes. Notifications for HasParams and the popup are raised in
		/// every case.
		/// </summary>
		private void RemoveParam(IndicatorParamViewModel ip = null)
		{
			if (ip == null && indicator.Params.Count > 0)
			{
				indicator.Params.RemoveAt(indicator.Params.Count - 1);
				indicatorParams.RemoveAt(indicatorParams.Count - 1);
				NotifyPropertyChanged(nameof(IsIndicatorParamsVisible));
			}
			else
			{
				var index = -1;
				for (var i = 0; i < indicatorParams.Count; i++)
					if (indicatorParams[i] == ip)
					{
						index = i;
						break;
					}

				if (index != -1)
				{
					indicator.Params.RemoveAt(index);
					indicatorParams.RemoveAt(index);
					NotifyPropertyChanged(nameof(IsIndicatorParamsVisible));
				}
			}

			NotifyPropertyChanged(nameof(HasParams));
			NotifyPropertyChanged(nameof(PatternPopUpList));
		}

		/// <summary>
		/// Any running timer is stopped first, so only one poll runs at a time. AutoReset keeps
		/// firing every ms milliseconds until StopTimer. Elapsed runs on a thread-pool thread
		/// because no SynchronizingObject is set.
		/// </summary>
		private void StartTimer(int ms, Action act)
		{
			StopTimer();
			timer = new Timer(ms);
			timer.Elapsed += (sender, e) =>
			                 {
				                 act();
			                 };
			timer.AutoReset = true;
			timer.Enabled = true;
		}

		/// <summary>
		/// Can be called repeatedly; with no timer it only clears the field.
		/// </summary>
		private void StopTimer()
		{
			if (timer != null)
			{
				timer.Stop();
				timer.Dispose();
			}

			timer = null;
		}

		private void OnPropertyChange(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Values outside the range, e.g. 0 or 3, throw a plain Exception naming the value.
		/// </summary>
		public static void EnsureType(int type)
		{
			if (type < EDITTYPE_FORMULA || type > EDITTYPE_PYTHON)
				throw new Exception("IndicatorCreateWindowModel 类型错误，不存在类型: " + type);
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Compares the indicator's current hash with the baseline from construction or the last
		/// successful save. Equal hashes close silently; otherwise the user is asked, and answering
		/// No cancels the close.
		/// </summary>
		public void OnWindowClosing(object sender, CancelEventArgs e)
		{
			//当前指标未修改退出
			if (indicator.GetHashCode() == initIndicatorHashCode)
				return;

			// 弹出警示
			if (MessageBox.Show("您所做的修改还未保存，确定关闭页面？", "关闭窗口", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				e.Cancel = true;
		}
	}
}
