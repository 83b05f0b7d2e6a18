/*
 * Wraps one PublishedIndicatorItem for display in an indicator list, exposing its id, avatar, VIP
 * flag, publisher, version, status tip and enabled flag. Setters write through to the wrapped item
 * and raise change notifications. Derived getters turn the item's store state and
 * automatic-publish state into one label. The list view model reads Indicator and Id for its menu
 * actions and sets IsEnabled after a successful hide toggle.
 */
using Newtonsoft.Json;
using quant.Models;
using quant.Utils;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using System;

namespace quant.ViewModels.Indicator
{
    class IndicatorItemViewModel : ViewModelBase
    {
        private PublishedIndicatorItem indicatorItem;

        public PublishedIndicatorItem Indicator
        {
            get { return indicatorItem; }
        }

        public string Id
        {
            get { return indicatorItem.Id; }
        }

        public ImageSource Image
        {
            // The setter only raises "Image"; the assignment in the callback below makes the
            // binding call the getter again.
            set { NotifyPropertyChanged("Image"); }
            get
            {
                return ImageHelper.GetImage(indicatorItem.Image, @"..\..\assets\images\avatar.jpg", imagePath =>
                {
                    Image = imagePath;
                });
            }
        }

        public bool IsVip
        {
            // VIP means level 2 or higher: level 1 gives false and level 2 gives true.
            get { return indicatorItem.VipLevel >= 2; }
        }

        public int VipLevel
        {
            // Also raises IsVip so the derived flag follows the level.
            set { indicatorItem.VipLevel = value; NotifyPropertyChanged("IsVip"); NotifyPropertyChanged("VipLevel"); }
            get { return indicatorItem.VipLevel; }
        }

        public string IndicatorName
        {
            set { indicatorItem.IndicatorName = value; NotifyPropertyChanged("IndicatorName"); }
            get { return indicatorItem.IndicatorName; }
        }

        public string UserName
        {
            set
            {
                indicatorItem.UserName = value;
                NotifyPropertyChanged("UserName");
            }
            get
            {
                // A theme indicator shows a fixed theme label instead of its publisher; the setter
                // still stores the raw name.
                return indicatorItem.IsTheme ? "主题指标" : "发布者: " + indicatorItem.UserName;
            }
        }

        public string Version
        {
            set { indicatorItem.Version = value; NotifyPropertyChanged("Version"); }
            get
            {
                return "版本" + indicatorItem.Version;
            }
        }

        public string Tip
        {
            get
            {
                // A store-audited item shows its price state, checked in this order: purchased,
                // coin price above 0, point price above 0, free; QCoin 0 and Points 30 give
                // "30量豆". Other non-NULL store states give review labels. With no store state, the
                // automatic publish state is used, and unknown states give an empty string.
                if(indicatorItem.StoreState == IndicatorState.STORE_AUDITED)
                {
                    if (indicatorItem.IsPurchased)
                    {
                        return "已购买";
                    } else if(indicatorItem.QCoin > 0)
                    {
                        return indicatorItem.QCoin + "金币";
                    }
                    else if(indicatorItem.Points > 0)
                    {
                        return indicatorItem.Points + "量豆";
                    }
                    else
                    {
                        return "免费";
                    }
                } else if(indicatorItem.StoreState != IndicatorState.NULL)
                {
                    switch (indicatorItem.StoreState)
                    {
                        case IndicatorState.STORE_PENDING:
                        case IndicatorState.STORE_AUDITTING:
                            return "审核中";
                        case IndicatorState.STORE_REJECTED:
                            return "审核未通过";
                        case IndicatorState.STORE_AUDITED:
                            return "审核通过";
                        default:
                            return "";
                    }
                } else
                {
                    switch (indicatorItem.State)
                    {
                        case IndicatorState.AUTO_PENDING:
                        case IndicatorState.AUTO_AUDITTING:
                            return "发布中";
                        case IndicatorState.AUTO_REJECTED:
                            return "发布失败";
                        case IndicatorState.AUTO_AUDITED:
                            return "发布成功";
                        default:
                            return "";
                    }
                }
                
            }
        }

        public bool IsEnabled {
            set { indicatorItem.Enabled = value; NotifyPropertyChanged("IsEnabled"); }
            // A null Enabled counts as enabled.
            get { return indicatorItem.Enabled ?? true; }
        }

        public IndicatorItemViewModel(PublishedIndicatorItem indicator)
        {
            // Rejecting null here lets every getter use indicatorItem without checks.
            if (indicator == null) throw new Exception("IndicatorItemViewModel construct error, indicator cannot be null!");
            this.indicatorItem = indicator;
        }

        public void Purchase()
        {
            indicatorItem.IsPurchased = true;
            NotifyPropertyChanged("Price");
        }

        public override string ToString()
        {
            return indicatorItem.ToString();
        }
    }
}
