/*
 * Plain holder for text with a foreground and a background color, each given as a color string
 * such as a name or hex code. It raises no change notifications, so bound views do not see later
 * changes.
 */
namespace quant.ViewModels.common
{
    class ColoredText
    {
        public static readonly string COLOR_NORMAL = "#333333";
        public static readonly string COLOR_TRANSPARENT = "transparent";
        public static readonly string COLOR_RED = "red";
        public static readonly string COLOR_GREEN = "green";
        public static readonly string COLOR_GRAY = "#CCCCCC";
        public static readonly string COLOR_LIGHT_WHITE = "#999999";
        public static readonly string COLOR_DARK_GRAY = "#666666";

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private string color;
        public string Color
        {
            get { return color; }
            set { color = value; }
        }

        private string backgroundColor;
        public string BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        public ColoredText()
        {
            text = "";
            color = COLOR_NORMAL;
            backgroundColor = COLOR_TRANSPARENT;
        }

        public ColoredText(string text, string color = null, string backgroundColor = null)
        {
            this.text = text;
            // A null color falls back to COLOR_NORMAL and a null background to COLOR_TRANSPARENT,
            // so new ColoredText("x") gets #333333 on transparent.
            this.color = color != null ? color : COLOR_NORMAL;
            this.backgroundColor = backgroundColor != null ? backgroundColor : COLOR_TRANSPARENT;
        }
    }
}
