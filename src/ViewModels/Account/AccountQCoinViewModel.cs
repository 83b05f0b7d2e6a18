using quant.Models;
using quant.Utils;
using System;
using System.Windows.Media;

namespace quant.ViewModels.Account
{
    class AccountQCoinViewModel: ViewModelBase
    {
        /// <summary>
        /// Built with each page, so it holds the id of the user signed in when the page opens.
        /// </summary>
        private readonly String qrcodeUrl = Utils.ResourceManager.Hosts.GetAddress("http://203.0.113.10:12151/v1/pay/wechat_pay.png?category=qcoin&user_id=" + User.GetInstance().UserId);

        public ImageSource Image
        {
            get
            {
                // Returns a loading placeholder first. When the download finishes, raising the
                // change makes the binding read the loaded image.
                return ImageHelper.GetImage(qrcodeUrl, "../../assets/images/loading.gif", (ImageSource image) =>
                {
                    NotifyPropertyChanged("Image");
                });
            }
        }

        public AccountQCoinViewModel()
        {
        }

    }
}
