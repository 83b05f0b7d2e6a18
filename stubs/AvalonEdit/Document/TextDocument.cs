// Stand-in for AvalonEdit's TextDocument: the text of an editor, with its file name, its lines and
// edits by offset.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private string text;
        private List<int> lineStarts;
        private readonly List<DocumentLine> lines = new List<DocumentLine>();

        public event EventHandler TextChanged;

        public TextDocument() : this("")
        {
        }

        public TextDocument(string initialText)
        {
            text = initialText ?? "";
        }

        public string FileName { get; set; }

        public string Text
        {
            get { return text; }
            // A null text becomes empty in this stub; AvalonEdit's TextDocument throws
            // ArgumentNullException for null.
            set { Replace(0, text.Length, value ?? ""); }
        }

        /// <summary>
        /// The lines, first line first. A line keeps its number, so its offset follows the edits.
        /// </summary>
        public IList<DocumentLine> Lines
        {
            get
            {
                int count = LineStarts.Count;
                while (lines.Count < count)
                {
                    lines.Add(new DocumentLine(this, lines.Count));
                }
                return lines.GetRange(0, count);
            }
        }

        public string GetText(int offset, int length)
        {
            return text.Substring(offset, length);
        }

        public void Insert(int offset, string insertedText)
        {
            Replace(offset, 0, insertedText ?? "");
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, "");
        }

        /// <summary>
        /// This stub never checks the calling thread; AvalonEdit throws when another thread edits
        /// the document.
        /// </summary>
        private void Replace(int offset, int length, string newText)
        {
            string result = text.Remove(offset, length).Insert(offset, newText);
            if (result == text)
            {
                return;
            }
            text = result;
            lineStarts = null;
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private List<int> LineStarts
        {
            get
            {
                if (lineStarts == null)
                {
                    lineStarts = new List<int> { 0 };
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == '\n' || (text[i] == '\r' && (i + 1 == text.Length || text[i + 1] != '\n')))
                        {
                            lineStarts.Add(i + 1);
                        }
                    }
                }
                return lineStarts;
            }
        }

        internal int GetLineOffset(int index)
        {
            return LineStarts[index];
        }

        internal int GetLineLength(int index)
        {
            int end = index + 1 < LineStarts.Count ? LineStarts[index + 1] : text.Length;
            while (end > LineStarts[index] && (text[end - 1] == '\n' || text[end - 1] == '\r'))
            {
                end--;
            }
            return end - LineStarts[index];
        }

        /// <summary>
        /// The 1-based number of the line that holds the offset.
        /// </summary>
        internal int GetLineNumberByOffset(int offset)
        {
            int index = LineStarts.BinarySearch(offset);
            return index >= 0 ? index + 1 : ~index;
        }
    }
}
