// Stand-in for the MvvmDialogs package: the interface of a view model shown as a modal dialog.
using System.ComponentModel;

namespace MvvmDialogs
{
    public interface IModalDialogViewModel : INotifyPropertyChanged
    {
        bool? DialogResult { get; }
    }
}
