/*
 * Renders a small XML-formatted markup string into the Inlines of a templated TextBlock, one Run
 * per text node. The markup is loaded with XmlDocument and walked depth-first. Each text node
 * takes a color and font size from the inline style attributes of its enclosing elements, with
 * inner values overriding outer ones. Strings that do not start with '<' are shown as plain text,
 * and markup that fails to load or convert is shown raw. TextWrapping is stored as a string
 * dependency property and mapped to the enum, and neither property reaches the TextBlock until
 * OnApplyTemplate has found it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace quant.Controls
{

    public class HtmlTextBlock : Control
    {
        /// <summary>
        /// Name of the TextBlock template part that receives the runs.
        /// </summary>
        private const string ElEMENT_MAIN_TEXTBLOCK_NAME = "ElementMainTextBlock";
        /// <summary>
        /// 标识 DependencyProperty的依赖关系属性
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register(
            "Html",
            typeof(string),
            typeof(HtmlTextBlock),
            new PropertyMetadata("", OnHtmlPropertyChanged));

        /// <summary>
        /// Stored as a string; the CLR property converts to and from the TextWrapping enum through
        /// GetTextWrappingByString and ToString.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
            "TextWrapping",
            typeof(string),
            typeof(HtmlTextBlock),
            new PropertyMetadata("", OnTextWrappingPropertyChanged));

        /// <summary>
        /// Reused for every render and cleared before each load; with a null XmlResolver, external
        /// resources the markup references are not resolved.
        /// </summary>
        XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
        private TextBlock mainTextBlock;

        /// <summary>
        /// Replaced on each load attempt and filled by TraverseNodes in document order.
        /// </summary>
        private List<HtmlAttributedText> attributedTextArray;

        /// <summary>
        /// 添加 OverrideMetadata 以向依赖关系属性注册格式包含创建绑定的代码 和保存属性值的代码。
        /// </summary>
        static HtmlTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HtmlTextBlock), new FrameworkPropertyMetadata(typeof(HtmlTextBlock)));
        }
        /// <summary>
        /// 依赖关系属性发生更改，更新样式
        /// </summary>
        /// <param name="d">属性依赖关系对象</param>
        /// <param name="e">属性依赖关系更改参数</param>
        private static void OnHtmlPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HtmlTextBlock elementFilterItems = (HtmlTextBlock)d;
            // The string casts match the property's registered type.
            elementFilterItems.OnHtmlPropertyChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnTextWrappingPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HtmlTextBlock elementFilterItems = (HtmlTextBlock)d;
            elementFilterItems.OnTextWrappingPropertyChanged(GetTextWrappingByString((string)e.OldValue), GetTextWrappingByString((string)e.NewValue));
        }

        /// <summary>
        /// Matching is case-sensitive, and every other string, including the empty default and
        /// "NoWrap", maps to NoWrap.
        /// </summary>
        private static TextWrapping GetTextWrappingByString(string type) {
            switch(type)
            {
                case "Wrap":
                    return TextWrapping.Wrap;
                case "WrapWithOverflow":
                    return TextWrapping.WrapWithOverflow;
                default:
                    return TextWrapping.NoWrap;
            }
        }

        public string Html
        {
            get
            {
                return (string)GetValue(HtmlProperty);
            }
            set
            {
                SetValue(HtmlProperty, value);
            }
        }

        public TextWrapping TextWrapping
        {
            get
            {
                return GetTextWrappingByString((string)GetValue(TextWrappingProperty));
            }
            set
            {
                // Stores the enum name; for example, TextWrapping.Wrap becomes "Wrap", which the
                // getter maps back.
                SetValue(TextWrappingProperty, value.ToString());
            }
        }

        /// <summary>
        /// 应用Style样式是调用改方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.mainTextBlock = GetTemplateChild(ElEMENT_MAIN_TEXTBLOCK_NAME) as TextBlock;
            // The change callbacks skip their work while mainTextBlock is null, so values set
            // before the template applies are pushed here.
            this.mainTextBlock.TextWrapping = TextWrapping;
            this.RefreshTextblockByHtmlString(Html);
        }

        private void OnHtmlPropertyChanged(string oldValue, string newValue)
        {
            if (this.mainTextBlock != null)
            {
                this.RefreshTextblockByHtmlString(newValue);
            }
        }

        private void OnTextWrappingPropertyChanged(TextWrapping oldValue, TextWrapping newValue)
        {
            if (this.mainTextBlock != null)
            {
                this.mainTextBlock.TextWrapping = newValue;
            }
        }

        private void RefreshTextblockByHtmlString(string htmlString)
        {
            // Cleared first, so a null or empty Html leaves the block empty.
            this.mainTextBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(htmlString))
            {
                return;
            }
            // Only a leading '<' triggers parsing; text with a leading space before the markup is
            // shown verbatim.
            if (!htmlString.StartsWith("<"))
            {
                this.mainTextBlock.Inlines.Add(new Run(htmlString));
                return;
            }
            try
            {
                this.xmlDoc.RemoveAll();
                // LoadXml needs well-formed XML with one root element; "<b>x</b><i>y</i>" throws
                // and goes to the catch.
                this.xmlDoc.LoadXml(htmlString);
                this.attributedTextArray = new List<HtmlAttributedText>();
                // The document node has no attributes of its own, so the walk starts from empty
                // attributes.
                TraverseNodes(xmlDoc.ChildNodes, HtmlAttributes.GetAttributesByAttributes(xmlDoc.Attributes));

                foreach (var item in this.attributedTextArray)
                {
                    // XmlDocument already decodes entities in text nodes, so this replaces a
                    // second level; for example "&amp;lt;" loads as "&lt;" and is displayed as
                    // "<".
                    Run run = new Run(item.Text.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'"));
                    // BrushConverter accepts color names such as "Red" and hex forms such as
                    // "#FF0000"; an unconvertible value throws into the catch.
                    if (!string.IsNullOrEmpty(item.Attrs.Color))
                    {
                        run.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(item.Attrs.Color);
                    }
                    // Zero means unset, so the run keeps the font size it inherits from the
                    // TextBlock.
                    if (item.Attrs.FontSize != 0)
                    {
                        run.FontSize = item.Attrs.FontSize;
                    }
                    this.mainTextBlock.Inlines.Add(run);
                }
            }
            catch
            {
                // The raw markup is appended as a single run after any runs already added in this
                // pass.
                this.mainTextBlock.Inlines.Add(new Run(htmlString));
            }
        }

        /// <summary>
        /// Walks depth-first in document order. Each node's attributes are its parent's, extended
        /// by its own style, and only XmlNodeType.Text nodes add entries, so CDATA and whitespace
        /// nodes add none. For "&lt;p style='color:red'&gt;a&lt;b
        /// style='font-size:14'&gt;b&lt;/b&gt;&lt;/p&gt;" this records ("a", red, 0) and then ("b",
        /// red, 14).
        /// </summary>
        private void TraverseNodes(XmlNodeList nodes, HtmlAttributes parentAttrs)
        {
            foreach (XmlNode node in nodes)
            {
                HtmlAttributes attrs = parentAttrs.Extend(HtmlAttributes.GetAttributesByAttributes(node.Attributes));
                if (node.NodeType.Equals(XmlNodeType.Text))
                {
                    HtmlAttributedText attrText = new HtmlAttributedText(node.Value, attrs);
                    this.attributedTextArray.Add(attrText);
                }
                TraverseNodes(node.ChildNodes, attrs.Clone());
            }
        }

        /// <summary>
        /// Pairs a text node's value with the attributes in effect at that node.
        /// </summary>
        class HtmlAttributedText
        {
            public string Text;
            public HtmlAttributes Attrs;
            public HtmlAttributedText()
            {
                Text = "";
                Attrs = new HtmlAttributes();
            }

            public HtmlAttributedText(string text, HtmlAttributes attrs)
            {
                Text = text;
                Attrs = attrs;
            }

            public override string ToString()
            {
                return "text: " + Text + ", attributes: { " + Attrs.ToString() + " }";
            }
        }

        /// <summary>
        /// Color is kept as the raw style string and FontSize as an integer; an empty Color or a
        /// FontSize of 0 means unset.
        /// </summary>
        class HtmlAttributes
        {
            public string Color;
            public int FontSize;

            static readonly char[] SEP1 = new char[] { ';' };
            static readonly char[] SEP2 = new char[] { ':' };
            /// <summary>
            /// Parses a CSS-like style string: "color:red;font-size:14" gives Color "red" and
            /// FontSize 14. Keys are lowercased but not trimmed, so " color" after a space is
            /// ignored. A piece without ':' or a non-integer size throws; the exception is written
            /// to the console and the values parsed so far are returned.
            /// </summary>
            public static HtmlAttributes GetAttributesByString(string attributedString)
            {
                HtmlAttributes attrs = new HtmlAttributes();
                if (string.IsNullOrEmpty(attributedString))
                {
                    return attrs;
                }
                try
                {
                    string[] splitStrings = attributedString.Split(SEP1);
                    foreach (var splitString in splitStrings)
                    {
                        string[] splitStrings2 = splitString.Split(SEP2);
                        switch(splitStrings2[0].ToLower())
                        {
                            case "color":
                                attrs.Color = splitStrings2[1];
                                break;
                            case "font-size":
                                attrs.FontSize = int.Parse(splitStrings2[1]);
                                break;
                        }
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("attributes text error: {0}", e);
                }
                return attrs;
            }

            /// <summary>
            /// Reads only the style attribute; a node without attributes or without style gets
            /// empty attributes.
            /// </summary>
            public static HtmlAttributes GetAttributesByAttributes(XmlAttributeCollection attributes) {
                if(attributes != null && attributes["style"] != null)
                {
                    return HtmlAttributes.GetAttributesByString(attributes["style"].Value);
                }
                return new HtmlAttributes();
            }

            public HtmlAttributes() { }

            public HtmlAttributes(string color, int fontSize)
            {
                Color = color;
                FontSize = fontSize;
            }

            public HtmlAttributes Clone()
            {
                // Both fields are copied into a new instance, so changing the copy leaves the
                // source untouched.
                return new HtmlAttributes { Color = this.Color, FontSize = this.FontSize };
            }

            /// <summary>
            /// Child values win when set: parent (red, 12) extended by child (empty, 16) gives
            /// (red, 16).
            /// </summary>
            public HtmlAttributes Extend(HtmlAttributes attr)
            {
                HtmlAttributes newAttrs = Clone();
                newAttrs.Color = string.IsNullOrEmpty(attr.Color) ? newAttrs.Color : attr.Color;
                newAttrs.FontSize = attr.FontSize == 0 ? newAttrs.FontSize : attr.FontSize;
                return newAttrs;
            }

            public override string ToString()
            {
                return "color: " + Color + ", fontsize: " + FontSize;
            }
        }
    }


}
