/*
 * Wraps one published strategy record for display in a list cell. Most properties read straight
 * through to the wrapped record. A few derive display text instead: the type icon and tooltip, the
 * price label, and the description, which depends on the list type passed to the constructor.
 * Whether the current user is a VIP is read once when the item is built.
 */
using quant.Models;
using quant.Utils;
using System;
using System.Windows.Media;

namespace quant.ViewModels.Strategy
{
    class StrategyItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped record. It is set only in the constructor, and every pass-through property
        /// reads from it.
        /// </summary>
        private PublishedStrategyItem strategy;
        /// <summary>
        /// Snapshot of the user's VIP state, taken at construction. A later change in the user's
        /// level is not reflected until the item is rebuilt.
        /// </summary>
        private bool isCurrentUserVip;
        /// <summary>
        /// List type, never null because the constructor turns null into "". Description compares
        /// against it.
        /// </summary>
        private string type;

        public PublishedStrategyItem Strategy
        {
            get { return strategy; }
        }

        public string Id
        {
            get { return strategy.Id; }
        }

        public string UserName
        {
            get { return strategy.UserName; }
        }

        public string Name
        {
            get { return StrategyNameHelper.GetStrategyName(strategy.StrategyName); }
        }

        public string TypeIcon
        {
            get
            {
                // Any type other than the three known keys falls back to the same icon as
                // "signal".
                switch (strategy.StrategyType)
                {
                    case "signal":
                        return "University";
                    case "round":
                        return "Recycle";
                    case "smallcap":
                        return "SortNumericDesc";
                    default:
                        return "University";
                }
            }
        }

        public string TypeTip
        {
            get
            {
                switch (strategy.StrategyType)
                {
                    case "signal":
                        return "全市场信号策略";
                    case "round":
                        return "定期调仓策略";
                    case "smallcap":
                        return "小市值策略";
                    default:
                        return "University";
                }
            }
        }

        public string Description
        {
            get
            {
                // Subscribed lists show the subscription expiry. A past ExpiredAt uses the
                // "expired on" wording; otherwise the "valid until" date is shown. Every other
                // list type shows the fixed returns caption.
                if (type.Equals("my_subscribed"))
                {
                    return strategy.ExpiredAt < DateTime.Now ? strategy.ExpiredAt.ToString("已于yyyy年M月d日过期") : strategy.ExpiredAt.ToString("订阅有效期：yyyy-MM-dd");
                }
                return "策略模型3年历史收益";
            }
        }

        public string Price
        {
            get
            {
                // Gold coins take precedence over points. For example, Qcoin 0 and Points 50 gives
                // "50" plus the points unit, and both zero gives the free label.
                if (strategy.Qcoin != 0)
                {
                    return strategy.Qcoin + "金币";
                }
                if (strategy.Points != 0)
                {
                    return strategy.Points + "量豆";
                }
                return "免费";
            }
        }

        public ImageSource Avatar
        {
            get
            {
                // The fallback asset path is passed along with a callback that assigns Avatar.
                // That assignment only raises PropertyChanged, so the binding calls this getter
                // again to pick up the loaded image.
                return ImageHelper.GetImage(strategy.Avatar, "..\\..\\assets\\images\\avatar.jpg", delegate (ImageSource imagePath)
                {
                    Avatar = imagePath;
                });
            }
            set
            {
                // The assigned value is ignored. The setter exists only to trigger a re-read of
                // the getter.
                NotifyPropertyChanged("Avatar");
            }
        }

        public string ChartUrl
        {
            get
            {
                return string.IsNullOrEmpty(strategy.Chart) ? "..\\..\\assets\\images\\blank.png" : strategy.Chart;
            }
        }

        public double AnnualReturns
        {
            get { return strategy.ReturnsAnnual; }
        }

        public double MaxDrawdown
        {
            get { return strategy.MaxDrawdown; }
        }

        public double Recent90Returns
        {
            get { return strategy.ReturnsRecent90; }
        }

        public double WinRate
        {
            get { return strategy.WinRate; }
        }

        public int VipLevel
        {
            get { return strategy.VipLevel; }
        }

        public bool IsVip
        {
            // A level of 2 or higher counts as VIP, which matches the threshold used for the
            // current user in the constructor.
            get { return strategy.VipLevel >= 2; }
        }

        public bool IsInvisible
        {
            get { return strategy.Invisible; }
        }

        public bool IsCurrentUserVip
        {
            get { return isCurrentUserVip; }
        }

        public bool IsCurrentUserNotVip
        {
            get { return !isCurrentUserVip; }
        }

        public StrategyItemViewModel(PublishedStrategyItem strategy, string type)
        {
            this.strategy = strategy;
            isCurrentUserVip = User.GetInstance().VipLevel >= 2;
            this.type = type ?? "";
        }

        public override string ToString()
        {
            return strategy.ToString();
        }
    }
}
