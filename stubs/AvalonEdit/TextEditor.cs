// Stand-in for AvalonEdit's TextEditor: a code editor control. Its default template is a TextBox,
// the part PART_TextBox, which shows and edits the text of the Document; there is no colouring.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class TextEditor : Control
    {
        public static readonly DependencyProperty IsReadOnlyProperty
            = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        public static readonly DependencyProperty SyntaxHighlightingProperty
            = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextEditor));

        /// <summary>
        /// Stored only and read by nothing, so no line numbers ever show, unlike AvalonEdit, which
        /// adds a line-number margin when this is true.
        /// </summary>
        public static readonly DependencyProperty ShowLineNumbersProperty
            = DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        private TextDocument document;
        private TextBox textBox;

        public event EventHandler TextChanged;

        static TextEditor()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetValue(TextBox.AcceptsReturnProperty, true);
            textBox.SetValue(TextBox.AcceptsTabProperty, true);
            textBox.SetValue(TextBox.TextWrappingProperty, TextWrapping.NoWrap);
            textBox.SetValue(TextBox.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            textBox.SetValue(TextBox.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            textBox.SetValue(FontFamilyProperty, new FontFamily("Consolas"));
            textBox.SetValue(BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            textBox.SetValue(ForegroundProperty, new TemplateBindingExtension(ForegroundProperty));
            textBox.SetValue(BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            textBox.SetValue(BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            textBox.SetValue(PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            textBox.SetValue(TextBox.IsReadOnlyProperty, new TemplateBindingExtension(IsReadOnlyProperty));
            var template = new ControlTemplate(typeof(TextEditor)) { VisualTree = textBox };
            template.Seal();
            // Its own style key: no theme style of a base class replaces this template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
            TemplateProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(template));
            BackgroundProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(Brushes.White));
        }

        public TextEditor()
        {
            TextArea = new TextArea(this);
            Document = new TextDocument();
        }

        public TextArea TextArea { get; }

        /// <summary>
        /// A plain property here, not a dependency property as in AvalonEdit, so XAML cannot bind
        /// it.
        /// </summary>
        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                {
                    document.TextChanged -= Document_TextChanged;
                }
                document = value;
                if (document != null)
                {
                    document.TextChanged += Document_TextChanged;
                }
                ShowDocumentText();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Text
        {
            get { return document == null ? "" : document.Text; }
            // With no document, this makes a new one; AvalonEdit throws instead, and on setting
            // Text it also moves the caret to 0 and clears the undo stack.
            set
            {
                if (document == null)
                {
                    Document = new TextDocument();
                }
                document.Text = value;
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return textBox == null ? 0 : textBox.HorizontalOffset; }
        }

        public double VerticalOffset
        {
            get { return textBox == null ? 0 : textBox.VerticalOffset; }
        }

        /// <summary>
        /// Get-only and 0 until the template is applied, unlike AvalonEdit, where the selection can
        /// also be set through this property.
        /// </summary>
        public int SelectionStart
        {
            get { return textBox == null ? 0 : textBox.SelectionStart; }
        }

        public int SelectionLength
        {
            get { return textBox == null ? 0 : textBox.SelectionLength; }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            textBox?.ScrollToHorizontalOffset(offset);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            textBox?.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// Does nothing until the template gives a text box; AvalonEdit selects in its document at
        /// any time.
        /// </summary>
        public void Select(int start, int length)
        {
            textBox?.Select(start, length);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
            {
                textBox.TextChanged -= TextBox_TextChanged;
            }
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox != null)
            {
                textBox.TextChanged += TextBox_TextChanged;
                ShowDocumentText();
            }
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            ShowDocumentText();
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (document != null && textBox.Text != document.Text)
            {
                document.Text = textBox.Text;
            }
        }

        /// <summary>
        /// Puts the document's text into the text box, keeping the selection where it can.
        /// </summary>
        private void ShowDocumentText()
        {
            if (textBox == null)
            {
                return;
            }
            textBox.IsEnabled = document != null;
            string text = Text;
            if (textBox.Text != text)
            {
                int start = Math.Min(textBox.SelectionStart, text.Length);
                int length = Math.Min(textBox.SelectionLength, text.Length - start);
                textBox.Text = text;
                textBox.Select(start, length);
            }
        }
    }
}
