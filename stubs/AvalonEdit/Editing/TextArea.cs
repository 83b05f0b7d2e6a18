// Stand-in for AvalonEdit's TextArea: here only the way to the editor's current selection.
namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        private readonly TextEditor editor;

        internal TextArea(TextEditor editor)
        {
            this.editor = editor;
        }

        /// <summary>
        /// Get-only and built anew from the text box on each read, unlike AvalonEdit's TextArea,
        /// whose Selection is stored and settable.
        /// </summary>
        public Selection Selection
        {
            get
            {
                var document = editor.Document;
                int start = editor.SelectionStart;
                int end = start + editor.SelectionLength;
                if (document == null)
                {
                    return new Selection(true, new TextViewPosition(1), new TextViewPosition(1));
                }
                return new Selection(start == end,
                    new TextViewPosition(document.GetLineNumberByOffset(start)),
                    new TextViewPosition(document.GetLineNumberByOffset(end)));
            }
        }
    }
}
