/*
 * Drives the QR-code login panel. Login requests a code and shows the panel, and each received
 * code starts a 500 ms polling timer that asks whether the code has been used to log in. On
 * success the user is stored, the panel is closed and "login_success" is sent with the main
 * window's token. On expiry the timer stops and a QRCodeData change is raised so the view can
 * react. The timer field is shared by SetQRCodeTimer, CloseQRCodeTimer and the timer callback;
 * System.Timers callbacks run on thread-pool threads.
 */
using log4net;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using System;
using System.Windows.Input;

namespace quant.ViewModels
{
    class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// A new Guid is generated each time the application runs, so the value is not stable
        /// across runs.
        /// </summary>
        public static readonly Guid Token = Guid.NewGuid();

        #region 成员变量

        private bool isQRCodeVisible = false;
        private QRCodeData qrCodeData = new QRCodeData(true);
        /// <summary>
        /// The lock object is static, so it serializes the success callbacks across every instance.
        /// </summary>
        private static object locker = new Object();
        private System.Timers.Timer timer;

        #endregion

        #region 属性

        public string AppName { get { return "量化大师"; } }
        public string LoginTitle { get { return "登录"; } }
        public string WechatOfficalAccountTitle { get { return "关注微信公众号"; } }
        public string DownloadTitle { get { return "下载手机APP"; } }

        public bool IsQRCodeVisible
        {
            get { return this.isQRCodeVisible; }
            set { this.isQRCodeVisible = value; NotifyPropertyChanged("IsQRCodeVisible"); }
        }

        public QRCodeData QRCodeData
        {
            get { return this.qrCodeData; }
            set { this.qrCodeData = value; NotifyPropertyChanged("QRCodeData"); }
        }

        #endregion

        #region 命令

        /// <summary>
        /// Each read of a command property builds a new RelayCommand.
        /// </summary>
        public ICommand LoginCmd { get { return new RelayCommand(this.Login); } }
        public ICommand CloseLoginCmd { get { return new RelayCommand(this.CloseLogin); } }
        public ICommand FollowWechatCmd { get { return new RelayCommand(this.FollowWechat); } }
        public ICommand DownloadAppCmd { get { return new RelayCommand(this.DownloadApp); } }
        public ICommand RefreshQRCodeCmd { get { return new RelayCommand(this.RefreshQRCodeUrl); } }

        #endregion

        #region Command methods

        private void Login()
        {
            this.GetQRCodeUrl();

            this.IsQRCodeVisible = true;
        }

        private void CloseLogin()
        {
            // Replaces the shown code with a fresh QRCodeData(true) before the timer is stopped
            // and the panel is hidden.
            QRCodeData = new QRCodeData(true);

            CloseQRCodeTimer();

            this.IsQRCodeVisible = false;
        }

        private void GetQRCodeUrl()
        {
            // QRCodeData is assigned before the timer starts, so polling always works on the newly
            // received code.
            User.GetLoginQrCode((data) =>
            {
                QRCodeData = data;
                SetQRCodeTimer();
            }, null);
        }

        /// <summary>
        /// 如果 QRCode 数据已经过期，那么请求生成一个新的 
        /// </summary>
        private void RefreshQRCodeUrl()
        {
            // Only an expired code is replaced; a refresh while the code is still live does
            // nothing.
            if (QRCodeData.IsExpired)
            {
                QRCodeData = new QRCodeData(true);
                GetQRCodeUrl();
            }
        }

        #endregion

        #region Timer methods

        private void SetQRCodeTimer()
        {
            // Closing any previous timer first keeps a single poller running and disposes the old
            // one.
            CloseQRCodeTimer();

            // With AutoReset on, the callback fires every 500 ms until CloseQRCodeTimer stops it.
            timer = new System.Timers.Timer(500);
            timer.Elapsed += this.OnTimerEvent;
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private void CloseQRCodeTimer()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Dispose();
            }
            this.timer = null;
        }

        private void OnTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // A missing code, or an ExpireSeconds of 0, stops the timer instead of polling.
            if (QRCodeData != null && QRCodeData.ExpireSeconds != 0)
            {
                if (QRCodeData.IsExpired)
                {
                    // Raising the change without replacing the object makes bindings re-read
                    // properties such as IsExpired.
                    NotifyPropertyChanged("QRCodeData");
                    CloseQRCodeTimer();
                }
                else
                {
                    QRCodeData.CheckIsLogin(
                        (user) =>
                        {
                            lock (locker)
                            {
                                // CloseLogin clears this flag inside the lock. If two overlapping
                                // polls both report success, only the first stores the user and
                                // sends the message, and a success after the panel was closed is
                                // ignored.
                                if (this.isQRCodeVisible)
                                {
                                    User.SetUser(user);
                                    this.CloseLogin();
                                    SendDefaultNotificationMessageWithToken("login_success", null, MainWindowModel.Token);
                                }
                            }
                        },
                        (errorMessage) =>
                        {
                            // Errors are only written to the console; the timer keeps polling.
                            Console.WriteLine(errorMessage);
                        }
                    );
                }
            }
            else
            {
                CloseQRCodeTimer();
            }
        }

        #endregion

        #region Others

        private void FollowWechat()
        {
            Console.WriteLine("follow wechat !!!!!!!!!!!!!");
        }

        private void DownloadApp()
        {
            Console.WriteLine("download app !!!!!!!!!!!!");
        }

        #endregion

    }
}
