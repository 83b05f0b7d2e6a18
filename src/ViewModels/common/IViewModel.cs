/*
 * Contract through which a view model is handed its view Control.
 */
using quant.Controls;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace quant.ViewModels.common
{
    interface IViewModel
    {
        void OnViewReady(Control view);
    }
}
