/*
 * Drives the user's saved strategies page. A fixed set of groups splits saved strategies by type
 * and by whether they are limited. Selecting a group, a refresh command, or a refresh event from
 * the main view model reloads the group's strategies from the server, newest first. A session
 * token makes sure only the latest request updates the page. Commands open a strategy's rule in an
 * editor window or delete it after confirmation.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.Views.Strategy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyMySavedViewModel : StateViewModelBase
    {
        public enum Category
        {
            LIMITED, UNLIMITED
        }
        /// <summary>
        /// Describes one selectable group. Key is the strategy type sent to the server. IsLimited
        /// chooses the limited or the saved array in the response and also decides whether VIP
        /// gating applies.
        /// </summary>
        public class Viewer
        {
            public bool IsLimited { get; set; }
            public string Key { get; set; }
            public string Name { get; set; }
            public string Icon { get; set; }

            public string SectionName
            {
                get
                {
                    return IsLimited ? "受控策略（私募VIP特权）" : "已保存策略";
                }
            }

            public Category Cat
            {
                get
                {
                    return IsLimited ? Category.LIMITED : Category.UNLIMITED;
                }
            }

            public Viewer() { }
            public Viewer(bool isLimited, string key, string name, string icon)
            {
                IsLimited = isLimited;
                Key = key;
                Name = name;
                Icon = icon;
            }
            public override string ToString()
            {
                return "is limited: " + IsLimited + " key: " + Key + " name: " + Name + " icon: " + Icon;
            }
            /// <summary>
            /// The hash is built from the ToString text, so two viewers with equal fields hash the
            /// same.
            /// </summary>
            public override int GetHashCode()
            {
                return ToString().GetHashCode();
            }
        }
        /// <summary>
        /// A read-only view over one saved strategy's JSON. Each property reads the token on
        /// demand. StrategyType comes from the group that loaded the item, not from the JSON.
        /// </summary>
        public class SavedStrategyItem
        {
            private JToken dataJSON;

            public bool IsLimited
            {
                get
                {
                    return JSONHelper.GetDataByName<bool>(dataJSON, "limited");
                }
            }

            public string CreateTime
            {
                get
                {
                    // updated_at is used when present, otherwise created_at. A timestamp from
                    // today shows only the time, and an older one shows a short year-month-day
                    // date.
                    var date = DateTimeHelper.ConvertISOStringToDateTime(dataJSON["updated_at"] != null ? JSONHelper.GetDataByName<string>(dataJSON, "updated_at") : JSONHelper.GetDataByName<string>(dataJSON, "created_at"));
                    return date.Date == DateTime.Now.Date ? date.ToString("HH:mm:ss") : date.ToString("yy-MM-dd");
                }
            }

            public string StrategyId
            {
                get
                {
                    return JSONHelper.GetDataByName<string>(dataJSON, "strategy_id");
                }
            }

            public string Name
            {
                get
                {
                    return JSONHelper.GetDataByName<string>(dataJSON, "name");
                }
            }

            public string StrategyType
            {
                get; set;
            }

            public SavedStrategyItem(JToken data, string strategyType)
            {
                dataJSON = data;
                StrategyType = strategyType;
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            // An index outside the group range falls back to 0, so with five groups a value of 7
            // selects the first group. Every assignment, even of the same index, triggers a
            // reload.
            set
            {
                if (value < 0 || value >= groups.Count)
                {
                    value = 0;
                }
                selectedIndex = value;
                NotifyPropertyChanged("SelectedIndex");
                RefreshByData(groups[selectedIndex]);
            }
        }
        public List<Viewer> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                NotifyPropertyChanged("Groups");
            }
        }
        public ObservableCollection<SavedStrategyItem> StrategyList
        {
            get { return strategyList; }
            set
            {
                strategyList = value;
                NotifyPropertyChanged("StrategyList");
            }
        }
        /// <summary>
        /// This flag and IsShowHintText are two views of one field, so each setter raises changes
        /// for both.
        /// </summary>
        public bool IsShowList
        {
            get { return isShowList; }
            set
            {
                isShowList = value;
                NotifyPropertyChanged("IsShowList");
                NotifyPropertyChanged("IsShowHintText");
            }
        }
        public bool IsShowHintText
        {
            get { return !isShowList; }
            set
            {
                isShowList = !value;
                NotifyPropertyChanged("IsShowList");
                NotifyPropertyChanged("IsShowHintText");
            }
        }
        public string HintText
        {
            get { return hintText; }
            set
            {
                hintText = value;
                NotifyPropertyChanged("HintText");
            }
        }

        private int selectedIndex;
        private List<Viewer> groups;
        private ObservableCollection<SavedStrategyItem> strategyList;
        private bool isShowList;
        private string hintText;

        /// <summary>
        /// Guards the start of each refresh, which checks the gate and installs a new session
        /// token.
        /// </summary>
        private object refreshSessionLock = new object();
        /// <summary>
        /// Identity of the most recent request. Callbacks whose captured token no longer matches
        /// return early, so a slow, outdated response never overwrites newer results.
        /// </summary>
        private object refreshSessionId;

        public StrategyMySavedViewModel(StrategyMainViewModel mvm)
        {
            IsWaiting = true;
            // Group keys repeat between the two sections, and only IsLimited tells them apart.
            groups = new List<Viewer>
            {
                new Viewer(false, "signal", "信号策略", "University"),
                new Viewer(false, "round", "定期调仓策略", "Recycle"),
                new Viewer(false, "smallcap", "小市值策略", "SortNumericAsc"),
                new Viewer(true, "signal", "信号策略", "University"),
                new Viewer(true, "round", "定期调仓策略", "Recycle")
            };
            selectedIndex = 0;
            // Loads the first group right away, so the page starts fetching as soon as it is
            // built.
            RefreshByData(groups[selectedIndex]);
            mvm.OnRefresh += delegate (ViewModelBase vm)
            {
                if (vm == this)
                {
                    RefreshByData(groups[selectedIndex]);
                }
            };
        }

        private void Refresh()
        {
            RefreshByData(groups[selectedIndex]);
        }

        private void RefreshByData(Viewer data)
        {
            lock (refreshSessionLock)
            {
                // Limited groups need VIP level 3, which is stricter than the level 2 used
                // elsewhere. Users below that see the privilege hint instead of a list, and no
                // request is sent.
                if (data.IsLimited && User.GetInstance().VipLevel < 3)
                {
                    IsShowList = false;
                    HintText = "受控策略为私募VIP特权，可以使用未发布的“指标公式”";
                    IsSuccessful = true;
                    return;
                }
                IsLoading = true;
                var sessionId = new object();
                refreshSessionId = sessionId;
                StrategyModel.GetMySavedStrategiesByType(data.Key).Then(delegate (JToken strategiesJSON)
                {
                    if (sessionId != refreshSessionId)
                    {
                        return;
                    }
                    // The response holds both sections, and the group picks which one to show.
                    var list = (data.IsLimited ? strategiesJSON["limited"] : strategiesJSON["saved"]).ToList();
                    var observable = new ObservableCollection<SavedStrategyItem>();
                    // Sorts newest first by updated_at. The Unix time is cached in each token
                    // under "_time", so each entry is parsed once and not on every comparison.
                    list.Sort(delegate (JToken a, JToken b)
                    {
                        if (a["_time"] == null)
                            a["_time"] = DateTimeHelper.ConvertISOStringToUnixTime(a["updated_at"].ToString());
                        if (b["_time"] == null)
                            b["_time"] = DateTimeHelper.ConvertISOStringToUnixTime(b["updated_at"].ToString());
                        return (int)b["_time"] - (int)a["_time"];
                    });
                    foreach (var json in list)
                    {
                        observable.Add(new SavedStrategyItem(json, data.Key));
                    }
                    StrategyList = observable;
                    // An empty result hides the list and shows the hint, which at that point has
                    // been replaced with the "no saved strategies" text.
                    IsShowList = observable.Count > 0;
                    HintText = "没有保存的策略，点击右上角的“新建策略”来创建新的策略";
                    // Success is reported after a short delay of 100 ms.
                    TimerHelper.SetTimeout(() => IsSuccessful = true, 100);
                }, delegate (string error)
                {
                    if (sessionId != refreshSessionId)
                    {
                        return;
                    }
                    IsFailed = true;
                });
            }
        }

        /// <summary>
        /// Removes the item locally. An unknown id does nothing.
        /// </summary>
        private void RemoveStrategyById(string id)
        {
            var item = GetStrategyById(id);
            if (item != null)
            {
                strategyList.Remove(item);
            }
        }

        /// <summary>
        /// Linear search by StrategyId that returns the first match, or null when nothing matches.
        /// </summary>
        private SavedStrategyItem GetStrategyById(string id)
        {
            foreach (SavedStrategyItem item in strategyList)
            {
                if (item.StrategyId.Equals(id))
                {
                    return item;
                }
            }
            return null;
        }

        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Refresh();
                });
            }
        }


        public ICommand StrategySelectCmd
        {
            get
            {
                return new RelayCommand<string>(strategyId =>
                {
                    // The work runs after a 100 ms delay.
                    TimerHelper.SetTimeout(() =>
                    {
                        // Small-cap strategies cannot be opened here. An alert is shown and no
                        // rule is fetched.
                        if (GetStrategyById(strategyId).StrategyType.Equals("smallcap"))
                        {
                            MainViewModel.PromptVM.ShowAlert("查看失败", "暂时不支持查看小市值策略，请在ios或android设备上查看编辑小市值策略", new List<string> { "知道了" });
                            return;
                        }
                        MainViewModel.PromptVM.ShowLoading("规则获取中");
                        StrategyModel.GetRuleById(strategyId, delegate (StrategyData data)
                        {
                            // The editor window is created on the UI thread through the
                            // dispatcher, 300 ms after the rule arrives. The loading toast is
                            // closed once the window is shown.
                            TimerHelper.SetTimeout(() =>
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    var window = new StrategyCreateWindow();
                                    var vm = new StrategyCreateWindowModel(data);
                                    window.DataContext = vm;
                                    window.Show();
                                    MainViewModel.PromptVM.CloseToast();
                                }));
                            }, 300);
                        }, delegate (string error)
                        {
                            MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new List<string> { "知道了" });
                        });
                    }, 100);
                });
            }
        }

        public ICommand StrategyRemoveCmd
        {
            get
            {
                return new RelayCommand<string>(strategyId =>
                {
                    // Nothing is sent unless the user confirms in the Yes/No dialog.
                    if (MessageBox.Show("确定删除此策略？该操作不可恢复。", "删除策略", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        MainViewModel.PromptVM.ShowLoading("删除中");
                        StrategyModel.RemoveStrategyById(strategyId).Then(delegate (JToken data)
                        {
                            // The item leaves the local list only after the server confirms the
                            // delete. When that empties the group, Refresh reloads it so the
                            // empty-state hint appears.
                            RemoveStrategyById(strategyId);
                            if (strategyList.Count == 0)
                            {
                                Refresh();
                            }
                            MainViewModel.PromptVM.CloseToast();
                        }, delegate (string error)
                        {
                            MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>{"知道了"});
                        });
                    }
                });
            }
        }
    }
}
