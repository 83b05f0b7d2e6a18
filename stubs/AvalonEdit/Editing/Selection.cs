// Stand-in for AvalonEdit's Selection: the selected range of the editor, by the lines it starts and
// ends on.
namespace ICSharpCode.AvalonEdit.Editing
{
    public class Selection
    {
        internal Selection(bool isEmpty, TextViewPosition startPosition, TextViewPosition endPosition)
        {
            IsEmpty = isEmpty;
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public bool IsEmpty { get; }

        public TextViewPosition StartPosition { get; }

        public TextViewPosition EndPosition { get; }
    }
}
