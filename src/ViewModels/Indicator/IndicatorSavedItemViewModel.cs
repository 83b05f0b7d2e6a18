/*
 * Read-only row wrapper over one saved indicator item that exposes its id, its name and a date
 * text that shows only the day.
 */
using quant.Models;
using System;

namespace quant.ViewModels.Indicator
{
    /// <summary>
    /// 指标管理子项
    /// </summary>
    class IndicatorSavedItemViewModel : ViewModelBase
    {
        private SavedIndicatorItem savedIndicatorItem;

        public string Id
        {
            get { return savedIndicatorItem.Id; }
        }
        public string Name
        {
            get { return savedIndicatorItem.Name; }
        }
        public string Time // 仅显示到天
        {
            get
            {
                DateTime date = savedIndicatorItem.Time;
                // Built as year, 年, month, 月, day, 日 without zero padding, so month 3 shows as 3
                // and not 03. The time of day is dropped.
                return date.Year + "年" + date.Month + "月" + date.Day + "日";
            }
        }

        public IndicatorSavedItemViewModel(SavedIndicatorItem sii)
        {
            savedIndicatorItem = sii;
        }

        public override string ToString()
        {
            // Debug text built from the same three display values.
            return "ID: " + Id + " Name: " + Name + " Time: " + Time;
        }
    }
}
