// Stand-in for SevenZipSharp's extraction event arguments.
using System;

namespace SevenZip
{
    public class ProgressEventArgs : EventArgs
    {
    }

    public class FileInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Set by a FileExtractionStarted handler to stop the extraction before this file.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
    }
}
