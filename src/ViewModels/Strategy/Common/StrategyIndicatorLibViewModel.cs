/*
 * Loads the indicator library as two lists of function groups, system and user, and lets the view
 * switch between them and pick a function. Each list has its own loading and error flags. A
 * refresh clears the error and sets loading; the IndicatorLib result callback then either stores
 * the new list or sets the error, and clears loading in both cases. The type chooses the sources:
 * "stoploss" reads system stop-loss groups and gives the user side a fixed empty group, while any
 * other type reads system and user indicator groups. Picking a function raises OnIndicatorClicked
 * with the chosen IndicatorFunction.
 */
using quant.Models;
using quant.Utils;
using quant.ViewModels.Indicator;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyIndicatorLibViewModel : ViewModelBase
    {
        /// <summary>
        /// Compared against "stoploss" in both refresh methods; it must not be null, since Equals
        /// is called on it.
        /// </summary>
        private string type;
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Passed to IndicatorLib.GetUserIndicatorGroups; it has no effect on the system list or on
        /// the stoploss user list.
        /// </summary>
        private bool isLimited;
        public bool IsLimited
        {
            get
            {
                return isLimited;
            }
            set
            {
                isLimited = value;
                NotifyPropertyChanged("IsLimited");
            }
        }

        private bool isSystemIndicatorSelected;
        public bool IsSystemIndicatorSelected
        {
            get
            {
                return isSystemIndicatorSelected;
            }
            set
            {
                isSystemIndicatorSelected = value;
                NotifyPropertyChanged("IsSystemIndicatorSelected");
                NotifyPropertyChanged("IsUserIndicatorSelected");
            }
        }
        /// <summary>
        /// Derived from isSystemIndicatorSelected, so the two flags are always opposite. Setting it
        /// goes through IsSystemIndicatorSelected, which raises change notices for both.
        /// </summary>
        public bool IsUserIndicatorSelected
        {
            get
            {
                return !isSystemIndicatorSelected;
            }
            set
            {
                IsSystemIndicatorSelected = !value;
            }
        }

        private bool isSystemIndicatorLoading;
        public bool IsSystemIndicatorLoading
        {
            get
            {
                return isSystemIndicatorLoading;
            }
            set
            {
                isSystemIndicatorLoading = value;
                NotifyPropertyChanged("IsSystemIndicatorLoading");
            }
        }

        private bool isUserIndicatorLoading;
        public bool IsUserIndicatorLoading
        {
            get
            {
                return isUserIndicatorLoading;
            }
            set
            {
                isUserIndicatorLoading = value;
                NotifyPropertyChanged("IsUserIndicatorLoading");
            }
        }

        private bool isSystemIndicatorError;
        public bool IsSystemIndicatorError
        {
            get
            {
                return isSystemIndicatorError;
            }
            set
            {
                isSystemIndicatorError = value;
                NotifyPropertyChanged("IsSystemIndicatorError");
            }
        }

        private bool isUserIndicatorError;
        public bool IsUserIndicatorError
        {
            get
            {
                return isUserIndicatorError;
            }
            set
            {
                isUserIndicatorError = value;
                NotifyPropertyChanged("IsUserIndicatorError");
            }
        }

        private List<IndicatorFunctionGroupViewModel> systemFunctionGroups;
        public List<IndicatorFunctionGroupViewModel> SystemFunctionGroups
        {
            get
            {
                return systemFunctionGroups;
            }
            set
            {
                systemFunctionGroups = value;
                NotifyPropertyChanged("SystemFunctionGroups");
            }
        }

        private List<IndicatorFunctionGroupViewModel> userFunctionGroups;
        public List<IndicatorFunctionGroupViewModel> UserFunctionGroups
        {
            get
            {
                return userFunctionGroups;
            }
            set
            {
                userFunctionGroups = value;
                NotifyPropertyChanged("UserFunctionGroups");
            }
        }

        /// <summary>
        /// Fields are assigned directly, so no change notices fire for them. The system tab starts
        /// selected, and both loads begin right away.
        /// </summary>
        public StrategyIndicatorLibViewModel(string type, bool limited)
        {
            this.type = type;
            this.isLimited = limited;

            this.isSystemIndicatorSelected = true;
            RefreshSystemIndicators();
            RefreshUserIndicators();
        }

        public void RefreshSystemIndicators()
        {
            // The error is cleared before loading starts, so a retry after a failure hides the old
            // error while the new request runs.
            IsSystemIndicatorError = false;
            IsSystemIndicatorLoading = true;

            // The stop-loss and indicator branches differ only in the IndicatorLib call. Both
            // results pass through CreateIndicatorFunctionGroupViewModel, so disabled and empty
            // groups are dropped.
            if(type.Equals("stoploss"))
            {
                IndicatorLib.GetSystemStoplossGroups()
                    .Then((groups) =>
                    {
                        SystemFunctionGroups = CreateIndicatorFunctionGroupViewModel(groups);
                        IsSystemIndicatorLoading = false;
                    }, (error) =>
                    {
                        IsSystemIndicatorError = true;
                        IsSystemIndicatorLoading = false;
                    });
            }
            else
            {
                IndicatorLib.GetSystemIndicatorGroups()
                .Then((groups) =>
                {
                    SystemFunctionGroups = CreateIndicatorFunctionGroupViewModel(groups);
                    IsSystemIndicatorLoading = false;
                }, (error) =>
                {
                    IsSystemIndicatorError = true;
                    IsSystemIndicatorLoading = false;
                });
            }
        }

        public void RefreshUserIndicators()
        {
            IsUserIndicatorError = false;
            IsUserIndicatorLoading = true;

            // The stoploss case completes within this call: loading is set and cleared at once,
            // and the user list becomes one group with no functions.
            if(type.Equals("stoploss"))
            {
                IsUserIndicatorLoading = false;
                List<IndicatorFunctionGroupViewModel> userFunctionGroups = new List<IndicatorFunctionGroupViewModel>();
                IndicatorFunctionGroup newGroup = new IndicatorFunctionGroup(0, "10000", "指标公式", "无相关指标公式", new List<IndicatorFunction>(), null);
                userFunctionGroups.Add(new IndicatorFunctionGroupViewModel(newGroup));
                UserFunctionGroups = userFunctionGroups;
            }
            else
            {
                IndicatorLib.GetUserIndicatorGroups(isLimited)
                .Then((groups) =>
                {
                    // User groups are wrapped as they come, without the enabled or empty-group
                    // filtering applied to system groups.
                    List<IndicatorFunctionGroupViewModel> userFunctionGroups = new List<IndicatorFunctionGroupViewModel>();
                    foreach (var group in groups)
                    {
                        userFunctionGroups.Add(new IndicatorFunctionGroupViewModel(group));
                    }
                    UserFunctionGroups = userFunctionGroups;
                    IsUserIndicatorLoading = false;
                }, (error) =>
                {
                    IsUserIndicatorError = true;
                    IsUserIndicatorLoading = false;
                });
            }
        }

        /// <summary>
        /// Create ViewModel with only enabled group and function
        /// </summary>
        private List<IndicatorFunctionGroupViewModel> CreateIndicatorFunctionGroupViewModel(List<IndicatorFunctionGroup> groups)
        {
            // Example: with three groups where the first is disabled and the second yields no
            // functions, only the third is returned. A disabled group is skipped before any view
            // model is built for it.
            List<IndicatorFunctionGroupViewModel> ret = new List<IndicatorFunctionGroupViewModel>();
            foreach (var group in groups)
            {
                if (group.IsEnabled == false)
                {
                    continue;
                }
                IndicatorFunctionGroupViewModel vm = new IndicatorFunctionGroupViewModel(group);
                if (vm.Functions.Count > 0)
                {
                    ret.Add(vm);
                }
            }
            return ret;
        }

        #region DELEGATE
        public ICommand SelectTab
        {
            get
            {
                // A new command is built on each read. The key "system" selects the system list,
                // and any other key selects the user list.
                return new RelayCommand<string>((key) =>
                {
                    if (key.Equals("system"))
                    {
                        IsSystemIndicatorSelected = true;
                    }
                    else
                    {
                        IsSystemIndicatorSelected = false;
                    }
                });
            }
        }

        public ICommand SelectIndicator
        {
            get
            {
                return new RelayCommand<IndicatorFunctionViewModel>((vm) =>
                {
                    // Nothing happens when no handler is attached. Otherwise handlers receive the
                    // model behind the clicked function view model, not the view model itself.
                    if (OnIndicatorClicked != null)
                    {
                        OnIndicatorClicked(vm.Function);
                    }
                });
            }
        }

        public delegate void IndicatorClicked(IndicatorFunction func);
        public event IndicatorClicked OnIndicatorClicked;
        #endregion
    }
}
