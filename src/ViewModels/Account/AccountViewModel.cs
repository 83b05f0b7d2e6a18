/*
 * Presents the signed-in user's profile as display strings for the account page, with fallback
 * text when there is no user instance. The constructor subscribes to the user's UserChanged event
 * and the finalizer unsubscribes. Changed user keys are mapped onto the property names the view
 * binds to, so only affected fields are refreshed.
 */
using quant.Models;
using quant.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace quant.ViewModels.Account
{
    class AccountViewModel: ViewModelBase
    {
        /// <summary>
        /// Captured once when the view model is built; later changes to the instance are not picked
        /// up here.
        /// </summary>
        private User user = User.GetInstance();

        public AccountViewModel()
        {
            if (user != null)
            { 
                user.UserChanged += OnUserChange;
            }
        }
        ~AccountViewModel()
        {
            if (user != null)
            {
                user.UserChanged -= OnUserChange;
            }
        }

        public String Nickname
        {
            get
            {
                if (user == null)
                {
                    return "未登录";
                }

                return user.Nickname;
            }
        }

        public String Gender
        {
            get
            {
                if (user == null)
                {
                    return "未知";
                }

                // Any value other than "male" shows as female.
                if (user.Gender.Equals("male"))
                {
                    return "男";
                }
                else
                {
                    return "女";
                }
            }
        }

        public String Vip
        {
            get
            {
                if (user == null)
                {
                    return "普通用户";
                }

                return user.VipLevelString;
            }
        }

        public int VipLevel
        {
            get
            {
                if (user == null)
                {
                    return 0;
                }

                return user.VipLevel;
            }
        }

        public Boolean IsVip
        {
            get
            {
                if (user == null)
                {
                    return false;
                }

                // VIP status means level 2 or higher; level 1 is not VIP.
                return user.VipLevel >= 2;
            }
        }

        public String QCoin
        {
            get
            {
                if (user == null)
                {
                    return "０枚";
                }

                return user.QCoin.ToString() + "枚";
            }
        }

        public String Points
        {
            get
            {
                if (user == null)
                {
                    return "0个";
                }

                return user.Points.ToString() + "个";
            }
        }

        public ImageSource Avatar
        {
            get
            {
                // Returns the image or a local placeholder; when loading completes the callback
                // assigns Avatar, whose setter only raises a change notification so the binding
                // reads the getter again.
                return ImageHelper.GetImage(user.Avatar, "../assets/images/avatar.jpg", (ImageSource imageUrl) =>
                {
                    Avatar = imageUrl;
                });
            }

            set
            {
                NotifyPropertyChanged("Avatar");
            }
        }

        private void OnUserChange(Object sender, List<String> changedKeys)
        {
            // A null key list means everything may have changed, so every displayed field is
            // refreshed.
            if (changedKeys == null)
            {
                NotifyPropertyChanged("Nickname");
                NotifyPropertyChanged("Gender");
                NotifyPropertyChanged("Vip");
                NotifyPropertyChanged("QCoin");
                NotifyPropertyChanged("Points");
                NotifyPropertyChanged("Avatar");

                return;
            }

            // Keys with no matching case are ignored.
            foreach (String key in changedKeys)
            {
                switch (key)
                {
                    case "Nickname":
                        NotifyPropertyChanged("Nickname");
                        break;
                    case "Gender":
                        NotifyPropertyChanged("Gender");
                        break;
                    // Both VIP keys refresh all three VIP-based properties, since each comes from
                    // the user's VIP data.
                    case "VipLevel":
                    case "VipLevelString":
                        NotifyPropertyChanged("Vip");
                        NotifyPropertyChanged("IsVip");
                        NotifyPropertyChanged("VipLevel");
                        break;
                    case "QCoin":
                        NotifyPropertyChanged("QCoin");
                        break;
                    case "Points":
                        NotifyPropertyChanged("Points");
                        break;
                    case "Avatar":
                        NotifyPropertyChanged("Avatar");
                        break;
                }
            }
        }
    }
}
