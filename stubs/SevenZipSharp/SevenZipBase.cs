// Stand-in for SevenZipSharp's SevenZipBase: keeps the path of the native 7-Zip library. The stand-in
// extractor reads archives with the managed SharpCompress package, so the library is never loaded.
namespace SevenZip
{
    public abstract class SevenZipBase
    {
        internal static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }
}
