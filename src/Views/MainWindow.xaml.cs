/*
 * Main window that can be dragged with the left mouse button and guards its own closing.
 * AppExitHelper can defer the close, which is then retried 300 ms later with closeAnyway set.
 * Otherwise the user must confirm before the whole application shuts down.
 */
using quant.Properties;
using quant.Utils;
using System.ComponentModel;
using System.Windows;

namespace quant.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When this is true, Closing returns at once, so the retried Close is not intercepted
        /// again.
        /// </summary>
        public bool closeAnyway = false;

        public MainWindow() {
            InitializeComponent();

            // view events
            MouseDown += new System.Windows.Input.MouseButtonEventHandler(MainWindow_MouseDown);
            Closing += MainView_Closing;
        }

        private void MainWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }

        private void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (closeAnyway) {
                return;
            }

            // When MainWindowExit returns true, this close is cancelled; its callback later sets
            // closeAnyway and calls Close after 300 ms.
            if (AppExitHelper.MainWindowExit(() =>
            {
                TimerHelper.SetTimeout(() =>
                {
                    closeAnyway = true;
                    Close();
                }, 300, true);
            })) {
                e.Cancel = true;
                return;
            }

            if (!e.Cancel && MessageBox.Show("确定退出“量化大师”？", "关闭提示",
                 MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) {
                e.Cancel = true;
                return;
            }

            // This ends the whole application, not just this window.
            Application.Current.Shutdown();
        }
    }
}
