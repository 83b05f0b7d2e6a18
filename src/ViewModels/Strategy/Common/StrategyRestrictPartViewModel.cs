/*
 * Keeps the trading restrictions of a strategy: which boards to buy on, whether ST and *ST shares
 * may be bought, limit-up and limit-down rules for buying and selling, and a new-listing window.
 * Each recorded setter passes the property name with its old and new values to PushAction, which
 * stores them in the undo helper only after StartRecord has been called. "undo" and "redo"
 * messages replay a stored entry by setting the named property through reflection, so property
 * names and their keys must stay in step. BoardError and STError hold messages and are not
 * recorded.
 */
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyRestrictPartViewModel : StrategyRulePartViewModel, IMessageReciever
    {
        /// <summary>
        /// False until StartRecord is called. Values set before that are never recorded, and
        /// nothing here turns recording off again.
        /// </summary>
        private bool isRecording;
        /// <summary>
        /// Each entry is a three-item list: property name, old value, new value.
        /// </summary>
        private UndoHelper<List<Object>> undoHelper;

        /// <summary>
        /// The two lists are parallel: the label at index i belongs to the symbol at the same
        /// index, so index 2 pairs with "month_1". Adding an entry to one list without the other
        /// breaks both directions of NewSharesDuration.
        /// </summary>
        public readonly static List<string> newShareList = new List<string> { "上市一周内", "上市2周内", "上市1个月内", "上市1个季度内", "上市半年内", "上市1年内" };
        public readonly static List<string> newShareSymbolList = new List<string> { "week_1", "week_2", "month_1", "quarter_1", "quarter_2", "year_1" };

        public StrategyRestrictPartViewModel() : base()
        {
            isRecording = false;
            undoHelper = new UndoHelper<List<object>>();
        }

        private bool isSH;
        public bool IsSH
        {
            get
            {
                return isSH;
            }
            set
            {
                // Each recorded setter pushes before it assigns, and it pushes even when the value
                // does not change, so setting IsSH to true twice records two entries.
                PushAction("IsSH", isSH, value);
                isSH = value;
                NotifyPropertyChanged("IsSH");
            }
        }

        private bool isSZ;
        public bool IsSZ
        {
            get
            {
                return isSZ;
            }
            set
            {
                PushAction("IsSZ", isSZ, value);
                isSZ = value;
                NotifyPropertyChanged("IsSZ");
            }
        }

        private bool isCYB;
        public bool IsCYB
        {
            get
            {
                return isCYB;
            }
            set
            {
                PushAction("IsCYB", isCYB, value);
                isCYB = value;
                NotifyPropertyChanged("IsCYB");
            }
        }

        private bool isZXB;
        public bool IsZXB
        {
            get
            {
                return isZXB;
            }
            set
            {
                PushAction("IsZXB", isZXB, value);
                isZXB = value;
                NotifyPropertyChanged("IsZXB");
            }
        }

        private string boardError;
        public string BoardError
        {
            get
            {
                return boardError;
            }
            set
            {
                boardError = value;
                NotifyPropertyChanged("BoardError");
            }
        }

        private bool isBuyNormal;
        public bool IsBuyNormal
        {
            get
            {
                return isBuyNormal;
            }
            set
            {
                PushAction("IsBuyNormal", isBuyNormal, value);
                isBuyNormal = value;
                NotifyPropertyChanged("IsBuyNormal");
            }
        }

        private bool isBuyST;
        public bool IsBuyST
        {
            get
            {
                return isBuyST;
            }
            set
            {
                PushAction("IsBuyST", isBuyST, value);
                isBuyST = value;
                NotifyPropertyChanged("IsBuyST");
            }
        }

        private bool isBuyStarST;
        public bool IsBuyStarST
        {
            get
            {
                return isBuyStarST;
            }
            set
            {
                PushAction("IsBuyStarST", isBuyStarST, value);
                isBuyStarST = value;
                NotifyPropertyChanged("IsBuyStarST");
            }
        }

        private string stError;
        public string STError
        {
            get
            {
                return stError;
            }
            set
            {
                stError = value;
                NotifyPropertyChanged("STError");
            }
        }

        private bool isNotBuyLimitUp;
        public bool IsNotBuyLimitUp
        {
            get
            {
                return isNotBuyLimitUp;
            }
            set
            {
                PushAction("IsNotBuyLimitUp", isNotBuyLimitUp, value);
                isNotBuyLimitUp = value;
                NotifyPropertyChanged("IsNotBuyLimitUp");
            }
        }

        private bool isNotBuyLimitDown;
        public bool IsNotBuyLimitDown
        {
            get
            {
                return isNotBuyLimitDown;
            }
            set
            {
                PushAction("IsNotBuyLimitDown", isNotBuyLimitDown, value);
                isNotBuyLimitDown = value;
                NotifyPropertyChanged("IsNotBuyLimitDown");
            }
        }

        private bool isNotBuyNew;
        public bool IsNotBuyNew
        {
            get
            {
                return isNotBuyNew;
            }
            set
            {
                PushAction("IsNotBuyNew", isNotBuyNew, value);
                isNotBuyNew = value;
                NotifyPropertyChanged("IsNotBuyNew");
            }
        }

        private string newShares;
        public string NewShares
        {
            get
            {
                return newShares;
            }
            set
            {
                // Also notifies NewSharesDuration, because that label is derived from this symbol.
                PushAction("NewShares", newShares, value);
                newShares = value;
                NotifyPropertyChanged("NewShares");
                NotifyPropertyChanged("NewSharesDuration");
            }
        }

        public string NewSharesDuration
        {
            get
            {
                // Maps the stored symbol to its label; an unknown or null symbol yields an empty
                // string.
                int index = newShareSymbolList.IndexOf(newShares);
                if (index > -1)
                {
                    return newShareList[index];
                }
                return "";
            }
            set
            {
                // The old symbol is read before newShares changes; a label not in the list is
                // ignored and nothing is recorded.
                string oldValue = newShares;
                int index = newShareList.IndexOf(value);
                if (index > -1)
                {
                    newShares = newShareSymbolList[index];
                    // Recorded under "NewShares" with symbols rather than labels, so undo and redo
                    // replay through the NewShares setter.
                    PushAction("NewShares", oldValue, newShares);
                    NotifyPropertyChanged("NewSharesDuration");
                    NotifyPropertyChanged("NewShares");
                }
            }
        }

        /// <summary>
        /// Returns the shared static label list itself.
        /// </summary>
        public List<string> NewSharesList
        {
            get
            {
                return StrategyRestrictPartViewModel.newShareList;
            }
        }

        private bool isNotSellLimitDown;
        public bool IsNotSellLimitDown
        {
            get
            {
                return isNotSellLimitDown;
            }
            set
            {
                PushAction("IsNotSellLimitDown", isNotSellLimitDown, value);
                isNotSellLimitDown = value;
                NotifyPropertyChanged("IsNotSellLimitDown");
            }
        }

        private bool isNotSellLimitUp;
        public bool IsNotSellLimitUp
        {
            get
            {
                return isNotSellLimitUp;
            }
            set
            {
                PushAction("IsNotSellLimitUp", isNotSellLimitUp, value);
                isNotSellLimitUp = value;
                NotifyPropertyChanged("IsNotSellLimitUp");
            }
        }

        private void PushAction(string key, object oldValue, object newValue)
        {
            // Each setter calls this before assigning, so oldValue is the value still in the
            // field.
            if (isRecording)
            {
                undoHelper.PushAction(new List<object> { key, oldValue, newValue });
            }
        }

        public void StartRecord()
        {
            isRecording = true;
        }

        /// <summary>
        /// Handles messages delivered through IMessageReciever; the undo and redo callbacks receive
        /// the entry the helper hands them.
        /// </summary>
        public void OnRecieveMessageByKey(string key)
        {
            // Matching ignores case, and any key other than undo or redo is ignored.
            switch (key.ToLower())
            {
                case "undo":
                    undoHelper.Undo((act) =>
                    {
                        // IgnoreOnce is called before the reflective set, because that set goes
                        // through the property setter, which calls PushAction again.
                        undoHelper.IgnoreOnce();
                        PropertyInfo info = GetType().GetProperty(act[0] as string);
                        // act[1] is the old value. GetProperty finds the property by the stored
                        // key, so each key must be a public property name of this class, and
                        // Convert.ChangeType turns the stored object back into that property's
                        // type.
                        info.SetValue(this, Convert.ChangeType(act[1], info.PropertyType), null);
                    });
                    break;
                case "redo":
                    undoHelper.Redo((act) =>
                    {
                        undoHelper.IgnoreOnce();
                        PropertyInfo info = GetType().GetProperty(act[0] as string);
                        // Redo applies act[2], the new value, the same way undo applies the old
                        // one.
                        info.SetValue(this, Convert.ChangeType(act[2], info.PropertyType), null);
                    });
                    break;
            }
        }
    }
}
