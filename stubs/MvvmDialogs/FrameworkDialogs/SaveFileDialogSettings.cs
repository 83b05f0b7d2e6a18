// Stand-in for the MvvmDialogs package: the settings of a save-file dialog.
namespace MvvmDialogs.FrameworkDialogs.SaveFile
{
    public class SaveFileDialogSettings
    {
        public string Title { get; set; } = "";
        public string Filter { get; set; } = "";
        public string FileName { get; set; } = "";
        public bool CheckFileExists { get; set; }
        public bool OverwritePrompt { get; set; } = true;
    }
}
