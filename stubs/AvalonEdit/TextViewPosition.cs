// Stand-in for AvalonEdit's TextViewPosition: a position in the editor, by its 1-based line.
namespace ICSharpCode.AvalonEdit
{
    public struct TextViewPosition
    {
        public TextViewPosition(int line)
        {
            Line = line;
        }

        public int Line { get; }
    }
}
