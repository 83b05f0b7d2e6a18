/*
 * Wraps an AvalonEdit TextEditor, taken from the control template, in a control with dependency
 * properties for text, read-only state, document and a save command. Property-changed callbacks
 * forward new values to the inner editor only once OnApplyTemplate has found it, and earlier
 * changes are not replayed, except BindableText, which is copied there. Switching Document stores
 * the outgoing document's scroll and selection by file name and restores them when that name
 * returns. Key and wheel handlers add Ctrl+S saving, Ctrl+slash line commenting and font zoom, and
 * the font size is kept in a key-value cache under the type name.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Controls
{
    class AvalonEditor : Control
    {
        public static readonly DependencyProperty BindableTextProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty DocumentProperty;
        public static readonly DependencyProperty SaveCommandProperty;
        public static readonly DependencyProperty SyntaxHighlightingProperty;
        public static readonly DependencyProperty ShowLineNumbersProperty;

        /// <summary>
        /// Keyed by TextDocument.FileName. Documents without a file name are never stored or
        /// restored, and a later document with the same name overwrites the entry.
        /// </summary>
        private Dictionary<string, DocumentPosition> documentPositionsByName = new Dictionary<string, DocumentPosition>();
        private ICSharpCode.AvalonEdit.TextEditor textEditor;

        /// <summary>
        /// Runs once, before the first instance exists, so the Python definition is registered
        /// before any editor can ask for it. The style key override makes WPF look up this
        /// control's default template by its own type.
        /// </summary>
        static AvalonEditor()
        {
            BindableTextProperty
                = DependencyProperty.Register("BindableText", typeof(object), typeof(AvalonEditor),
                    new PropertyMetadata("", OnBindableTextPropertyChanged));

            IsReadOnlyProperty
                = DependencyProperty.Register("IsReadOnly", typeof(object), typeof(AvalonEditor),
                    new PropertyMetadata("", OnIsReadOnlyPropertyChanged));

            DocumentProperty
                = DependencyProperty.Register("Document", typeof(object), typeof(AvalonEditor),
                    new PropertyMetadata("", OnDocumentPropertyChanged));

            SaveCommandProperty
                = DependencyProperty.Register("SaveCommand", typeof(ICommand), typeof(AvalonEditor));

            SyntaxHighlightingProperty
                = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(AvalonEditor));

            ShowLineNumbersProperty
                = DependencyProperty.Register("ShowLineNumbers", typeof(bool?), typeof(AvalonEditor));

            // 加入python的语法加亮
            PythonHighlightingInjecter.InjectPythonHighLighting();

            DefaultStyleKeyProperty.OverrideMetadata(typeof(AvalonEditor),
                new FrameworkPropertyMetadata(typeof(AvalonEditor)));
        }

        /// <summary>
        /// The new value is read with as, so a value of another type reaches the update method as
        /// null.
        /// </summary>
        private static void OnBindableTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AvalonEditor)d).UpdateBindableTextProperty(e.NewValue as string);
        }

        private static void OnIsReadOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AvalonEditor)d).UpdateIsReadOnlyProperty(e.NewValue as bool?);
        }


        private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AvalonEditor)d).UpdateDocumentProperty(e.NewValue as TextDocument);
        }

        public string BindableText
        {
            get { return GetValue(BindableTextProperty) as string; }
            set { SetValue(BindableTextProperty, value); }
        }

        public bool? IsReadOnly
        {
            get { return GetValue(IsReadOnlyProperty) as bool?; }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        

        public ICommand SaveCommand
        {
            get { return GetValue(SaveCommandProperty) as ICommand; }
            set { SetValue(SaveCommandProperty, value); }
        }
        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return GetValue(SyntaxHighlightingProperty) as IHighlightingDefinition; }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        public bool? ShowLineNumbers
        {
            get { return GetValue(ShowLineNumbersProperty) as bool?; }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public TextDocument Document
        {
            get { return GetValue(DocumentProperty) as TextDocument; }
            set { SetValue(DocumentProperty, value); }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a TextEditor part named Editor, because the handlers below
            // are attached to it directly.
            this.textEditor = this.GetTemplateChild("Editor") as TextEditor;
            this.textEditor.PreviewKeyDown += TextEditor_PreviewKeyDown;

            this.textEditor.PreviewMouseWheel += TextEditor_PreviewMouseWheel;
            this.textEditor.FontSize = GetCustomFontSize();
            // Two-way sync is wired only when BindableText has a local value, and a binding counts
            // as one. TextChanged pushes edits out, and UpdateBindableTextProperty compares the
            // text before writing, which stops the round trip.
            if (this.ReadLocalValue(BindableTextProperty) != DependencyProperty.UnsetValue)
            {
                this.textEditor.Text = this.BindableText;
                this.textEditor.TextChanged += (sender, e) => this.BindableText = textEditor.Text;
            }
        }

        private void TextEditor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Ctrl+wheel changes the size by one point within 6 to 30: at 30 a scroll up keeps
                // 30, and at 6 a scroll down keeps 6. The event is marked handled so the view does
                // not scroll as well.
                this.textEditor.FontSize = e.Delta > 0 ? (this.textEditor.FontSize < 30 ? this.textEditor.FontSize + 1 : this.textEditor.FontSize) : 
                    (this.textEditor.FontSize > 6 ? this.textEditor.FontSize - 1 : this.textEditor.FontSize);
                SetCustomFontSize((int)this.textEditor.FontSize);
                e.Handled = true;
            }
        }

        public void UpdateBindableTextProperty(string text)
        {
            if (this.textEditor != null && text != textEditor.Text)
            {
                textEditor.Text = text;
            }
        }

        public void UpdateIsReadOnlyProperty(bool? isReadOnly)
        {
            if (this.textEditor != null)
            {
                // A null value means not read-only.
                this.textEditor.IsReadOnly = isReadOnly ?? false;
            }
        }

        public void UpdateDocumentProperty(TextDocument document)
        {
            if (this.textEditor != null)
            {
                // The outgoing document's view state is captured before the swap, while the editor
                // still shows that document.
                if (this.textEditor.Document != null && !string.IsNullOrEmpty(this.textEditor.Document.FileName))
                {
                    this.documentPositionsByName[this.textEditor.Document.FileName] = new DocumentPosition(
                        this.textEditor.HorizontalOffset,
                        this.textEditor.VerticalOffset,
                        this.textEditor.SelectionStart,
                        this.textEditor.SelectionLength);
                }

                this.textEditor.Document = document;
                // The search panel is installed again on every document switch.
                ICSharpCode.AvalonEdit.Search.SearchPanel.Install(textEditor);

                if (document != null && !string.IsNullOrEmpty(document.FileName) && this.documentPositionsByName.ContainsKey(document.FileName))
                {
                    // Example: leaving a.py scrolled to 400 with 10 characters selected at offset
                    // 120 and later showing a.py again scrolls back to 400 and reselects those 10
                    // characters.
                    var documentPosition = this.documentPositionsByName[document.FileName];
                    this.textEditor.ScrollToHorizontalOffset(documentPosition.HorizontalOffset);
                    this.textEditor.ScrollToVerticalOffset(documentPosition.VerticalOffset);
                    this.textEditor.Select(documentPosition.SelectionStart, documentPosition.SelectionLength);
                }
            }
        }



        private void TextEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This method never sets e.Handled, so the editor still receives every key.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // 保存
                if (e.Key == Key.S && this.SaveCommand != null)
                {
                    // Shows the wait cursor while saving and clears the override 200 ms later.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The command receives the whole editor text as its parameter.
                    this.SaveCommand.Execute(this.textEditor.Text);
                    Utils.TimerHelper.SetTimeout(() => {
                        Mouse.OverrideCursor = null;
                    }, 200, true);
                }
                else if (e.Key == Key.Oem2)
                {
                    // Ctrl+Oem2, the slash key on a US layout, toggles a leading # on each
                    // selected line, and an empty selection does nothing.
                    Selection selection = this.textEditor.TextArea.Selection;
                    if (selection.IsEmpty)
                    {
                        return;
                    }
                    var textDocument = this.textEditor.Document;
                    IList<DocumentLine> lines = textDocument.Lines;
                    // Selection lines are 1-based and run backwards when the selection was made
                    // upward, so they are swapped and the loops start at index startLine - 1.
                    int startLine = selection.StartPosition.Line;
                    int endLine = selection.EndPosition.Line;

                    // The block counts as commented only if every non-blank line begins with #,
                    // and a line indented before its # counts as uncommented.
                    bool isAllUncomment = true;
                    if (startLine > endLine)
                    {
                        int t = startLine;
                        startLine = endLine;
                        endLine = t;
                    }
                    for (int i = startLine - 1; i < endLine; i++)
                    {
                        var line = lines[i];
                        string lineStr = textDocument.GetText(line.Offset, line.Length);
                        if (!string.IsNullOrWhiteSpace(lineStr) && !lineStr.StartsWith("#"))
                        {
                            isAllUncomment = false;
                            break;
                        }
                    }
                    // Blank lines are skipped. Otherwise the first character is removed when
                    // uncommenting, or # is inserted at column 0 when commenting. Example: x = 1
                    // and #y are not all commented, so both gain a #, giving #x = 1 and ##y.
                    for (int i = startLine - 1; i < endLine; i++)
                    {
                        var line = lines[i];
                        string lineStr = textDocument.GetText(line.Offset, line.Length);
                        if (!string.IsNullOrWhiteSpace(lineStr))
                        {
                            if (isAllUncomment)
                            {
                                textDocument.Remove(line.Offset, 1);
                            }
                            else
                            {
                                textDocument.Insert(line.Offset, "#");
                            }
                        }
                    }
                }
                // 改变字体大小
                else if (e.Key == Key.OemMinus || e.Key == Key.OemPlus)
                {
                    // OemPlus and OemMinus step the font size like Ctrl+wheel, within the same 6
                    // to 30 range, and the new size is saved.
                    this.textEditor.FontSize = e.Key == Key.OemPlus ? (this.textEditor.FontSize < 30 ? this.textEditor.FontSize + 1 : this.textEditor.FontSize) :
                        (this.textEditor.FontSize > 6 ? this.textEditor.FontSize - 1 : this.textEditor.FontSize);
                    SetCustomFontSize((int)this.textEditor.FontSize);
                    return;
                }
            }
            else if(this.textEditor.IsReadOnly)
            {
                // Without Ctrl, any key pressed in a read-only editor brings up a warning message
                // box.
                MessageBox.Show("代码运行期间不支持修改", "修改失败", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 取字号
        /// </summary>
        /// <returns></returns>
        private int GetCustomFontSize()
        {
            // The setting is a JSON object stored under the full type name, and an empty entry or
            // one that fails to parse gives the default of 14.
            string data = Utils.SQLiteCache.GetKeyValueDataString(this.GetType().ToString());
            int fontSize = 14;
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    fontSize = Utils.JSONHelper.GetDataByName<int>(Newtonsoft.Json.Linq.JObject.Parse(data), "fontSize", Newtonsoft.Json.Linq.JTokenType.None);
                }
                catch
                {
                    fontSize = 14;
                }
            }
            else
            {
                return 14;
            }
            return fontSize;
        }

        private void SetCustomFontSize(int fontSize)
        {
            // Existing JSON is updated in place, so other keys are kept. If the stored text is
            // missing or fails to parse, it is replaced by an object holding only fontSize, for
            // example {fontSize:16}.
            string data = Utils.SQLiteCache.GetKeyValueDataString(this.GetType().ToString());
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    var jData = Newtonsoft.Json.Linq.JObject.Parse(data);
                    jData["fontSize"] = fontSize;
                    Utils.SQLiteCache.SetKeyValueDataString(this.GetType().ToString(), jData.ToString());
                }
                catch
                {
                    Utils.SQLiteCache.SetKeyValueDataString(this.GetType().ToString(), "{fontSize:" + fontSize + "}");
                }
            }else
            {
                Utils.SQLiteCache.SetKeyValueDataString(this.GetType().ToString(), "{fontSize:" + fontSize + "}");
            }
        }
        /// <summary>
        /// 显示缩放，否则滚动条会在最底部
        /// </summary>
        private class DocumentPosition
        {
            /// <summary>
            /// Holds the view state of one document, captured when it is swapped out and applied
            /// when a document with the same FileName is shown again.
            /// </summary>
            public double HorizontalOffset;
            public double VerticalOffset;
            public int SelectionStart;
            public int SelectionLength;
            public DocumentPosition(double HorizontalOffset, double VerticalOffset, int SelectionStart, int SelectionLength)
            {
                this.HorizontalOffset = HorizontalOffset;
                this.VerticalOffset = VerticalOffset;
                this.SelectionStart = SelectionStart;
                this.SelectionLength = SelectionLength;
            }
        }
    }
}
