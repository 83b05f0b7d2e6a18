// Stand-in for AvalonEdit's DocumentLine: one line of a TextDocument, without its line break.
namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class DocumentLine
    {
        private readonly TextDocument document;
        private readonly int index;

        internal DocumentLine(TextDocument document, int index)
        {
            this.document = document;
            this.index = index;
        }

        public int Offset
        {
            get { return document.GetLineOffset(index); }
        }

        public int Length
        {
            get { return document.GetLineLength(index); }
        }
    }
}
