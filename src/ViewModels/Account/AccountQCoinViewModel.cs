using quant.Models;
using quant.Utils;
using System;
using System.Windows.Media;

namespace quant.ViewModels.Account
{
    class AccountQCoinViewModel: ViewModelBase
    {
        /// <summary>
        /// Being static readonly, this is built once when the type first loads, so it holds the
        /// user id from that moment.
        /// </summary>
        private static readonly String qrcodeUrl = Utils.ResourceManager.Hosts.GetAddress("http://203.0.113.10:12151/v1/pay/wechat_pay.png?category=qcoin&user_id=" + User.GetInstance().UserId);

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
