// Stand-in for AvalonEdit's SearchPanel: no panel is shown; Ctrl+F and F3 select the next occurrence
// of the selected text, from the end of the selection and round to the start.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchPanel
    {
        private static readonly ConditionalWeakTable<TextEditor, SearchPanel> panels = new ConditionalWeakTable<TextEditor, SearchPanel>();

        private readonly TextEditor editor;

        private SearchPanel(TextEditor editor)
        {
            this.editor = editor;
            editor.PreviewKeyDown += Editor_PreviewKeyDown;
        }

        public static SearchPanel Install(TextEditor editor)
        {
            return panels.GetValue(editor, e => new SearchPanel(e));
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+F3 also matches here and searches forward, where AvalonEdit's search finds the
            // previous match on Shift+F3.
            bool isFind = e.Key == Key.F3 || (e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            if (!isFind || editor.SelectionLength == 0)
            {
                return;
            }
            string text = editor.Text;
            string searched = text.Substring(editor.SelectionStart, editor.SelectionLength);
            int index = text.IndexOf(searched, editor.SelectionStart + editor.SelectionLength, StringComparison.CurrentCultureIgnoreCase);
            if (index < 0)
            {
                index = text.IndexOf(searched, StringComparison.CurrentCultureIgnoreCase);
            }
            editor.Select(index, searched.Length);
            e.Handled = true;
        }
    }
}
