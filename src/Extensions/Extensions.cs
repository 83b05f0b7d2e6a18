using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace quant.Extensions
{
    static class Extensions
    {
        public static void AppendText(this RichTextBox box, string text, string color)
        {
            // The text is inserted first. If BrushConverter cannot read the colour string, the
            // FormatException is swallowed and the text keeps its default colour.
            var bc = new BrushConverter();
            TextRange tr = new TextRange(box.Document.ContentEnd, box.Document.ContentEnd);
            tr.Text = text;
            try
            {
                tr.ApplyPropertyValue(TextElement.ForegroundProperty, bc.ConvertFromString(color));
            }
            catch (FormatException) { }
        }
        public static void MoveCaretToEnd(this RichTextBox box)
        {
            box.Selection.Select(box.Document.ContentEnd, box.Document.ContentEnd);
        }

        public static string UnescapeUnicode(this string str)
        {
            try
            {
                MatchCollection mc = Regex.Matches(str, "(\\\\u([\\w]{4}))");
                int position = 0;
                if (mc != null && mc.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    //逐步解析成中文字符        
                    foreach (Match ma in mc)
                    {
                        if (position < ma.Index)
                        {
                            sb.Append(str.Substring(position, ma.Index - position));
                        }
                        string v = ma.Value.Substring(2);
                        byte[] bytes = new byte[2];
                        int n = Convert.ToInt32(v.Substring(0, 2), 16);
                        int n1 = Convert.ToInt32(v.Substring(2), 16);
                        bytes[0] = (byte)n1;
                        bytes[1] = (byte)n;
                        sb.Append(Encoding.Unicode.GetString(bytes));
                        position = ma.Index + ma.Length;
                    }
                    if (position < str.Length)
                    {
                        sb.Append(str.Substring(position));
                    }
                    return sb.ToString();
                }
                else
                {
                    return str;
                }
            }
            catch
            {
                return str;
            }
        }
    }
}
