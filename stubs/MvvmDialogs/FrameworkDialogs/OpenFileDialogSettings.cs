// Stand-in for the MvvmDialogs package: the settings of an open-file dialog.
namespace MvvmDialogs.FrameworkDialogs.OpenFile
{
    public class OpenFileDialogSettings
    {
        public string Title { get; set; } = "";
        public string Filter { get; set; } = "";
        public string FileName { get; set; } = "";
        public bool CheckFileExists { get; set; } = true;
    }
}
