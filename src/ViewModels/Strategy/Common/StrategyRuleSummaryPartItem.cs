/*
 * Holds one row of a rule summary: a left text and a right text, each with a color string that is
 * either a color name or a hex value.
 */
namespace quant.ViewModels.Strategy.Common
{
    class StrategyRuleSummaryPartItem : ViewModelBase
    {
        public const string COLOR_TRANSPARENT = "TRANSPARENT";
        public const string COLOR_NORMAL = "#333333";
        public const string COLOR_LIGHT_GRAY = "#666666";
        public const string COLOR_GRAY = "#999999";
        public const string COLOR_ORANGE = "ORANGE";
        public const string COLOR_GREEN = "GREEN";

        private string leftText;
        public string LeftText
        {
            get
            {
                return leftText;
            }
            set
            {
                leftText = value;
                NotifyPropertyChanged("LeftText");
            }
        }

        private string leftTextColor;
        public string LeftTextColor
        {
            get
            {
                return leftTextColor;
            }
            set
            {
                leftTextColor = value;
                NotifyPropertyChanged("LeftTextColor");
            }
        }

        private string rightText;
        public string RightText
        {
            get
            {
                return rightText;
            }
            set
            {
                rightText = value;
                NotifyPropertyChanged("RightText");
            }
        }

        private string rightTextColor;
        public string RightTextColor
        {
            get
            {
                return rightTextColor;
            }
            set
            {
                rightTextColor = value;
                NotifyPropertyChanged("RightTextColor");
            }
        }

        /// <summary>
        /// A call with no arguments resolves to this constructor rather than the all-optional one,
        /// so it gives empty texts and lowercase "transparent" colors. Fields are set directly, so
        /// no change notices fire.
        /// </summary>
        public StrategyRuleSummaryPartItem() : base()
        {
            leftText = "";
            rightText = "";

            leftTextColor = "transparent";
            rightTextColor = "transparent";
        }

        /// <summary>
        /// Any argument selects this overload. Unspecified texts stay null, the left color defaults
        /// to COLOR_TRANSPARENT and the right color to COLOR_NORMAL. Example: passing only "Buy"
        /// gives left text "Buy" on transparent and a null right text in "#333333".
        /// </summary>
        public StrategyRuleSummaryPartItem(string leftText = null, string leftTextColor = COLOR_TRANSPARENT, string rightText = null, string rightTextColor = COLOR_NORMAL) : base()
        {
            this.leftText = leftText;
            this.leftTextColor = leftTextColor;
            this.rightText = rightText;
            this.rightTextColor = rightTextColor;
        }
    }
}
