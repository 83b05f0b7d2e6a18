/*
 * Supplies the About page with an icon path, the version string, a short commit id and a command
 * that asks the system to open the product web page.
 */
using quant.Utils;
using System.Diagnostics;
using System.Windows.Input;

namespace quant.ViewModels.Settings
{
    class SettingsAboutViewModel : ViewModelBase
    {
        public string Icon
        {
            get
            {
                return "../../assets/images/icon-256.png";
            }
        }

        public string Version
        {
            get
            {
                return Utils.Version.VersionString;
            }
        }

        public string Commit
        {
            get
            {
                // Keeps only the last seven characters of the version reported by AppUpdater,
                // which is read twice: once for its length and once for the cut.
                return quant.Utils.AppUpdater.GetCurrentVersion().Substring(quant.Utils.AppUpdater.GetCurrentVersion().Length - 7, 7);
            }
        }

        public ICommand Download
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Process.Start("http://www.product-site.example");
                });
            }
        }

        public SettingsAboutViewModel()
        {
            
        }
    }
}
