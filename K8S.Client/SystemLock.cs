/*
 * Locks the application after a period without input. Any input that WPF processes refreshes
 * lastInput, and a five-second timer compares the idle time with TimeOut in minutes. Once that
 * limit is reached while the main window is visible, a modal LockWindow owned by it is shown, and
 * the idle clock restarts when the window closes. Setting TimeOut raises TimeoutChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using K8S.Controls;
using K8S.Model;

namespace K8S.Client
{
    /// <summary>
    /// 系统锁：TimeOut 分钟（-1 从不）无操作后锁定程序，输入登录密码解锁
    /// </summary>
    public static class SystemLock
    {
        public static event Action<long> TimeoutChanged;

        /// <summary>
        /// Minutes of idle time before locking; zero or less, including the default -1, turns
        /// locking off.
        /// </summary>
        private static long timeOut = -1;
        public static long TimeOut
        {
            get { return timeOut; }
            set { timeOut = value; if (TimeoutChanged != null) { TimeoutChanged(value); } }
        }

        private static DateTime lastInput = DateTime.Now;
        private static bool locked;
        private static DispatcherTimer timer;

        // First touched on the UI thread (MainWindow's constructor subscribes TimeoutChanged).
        static SystemLock()
        {
            InputManager.Current.PreProcessInput += (s, e) => lastInput = DateTime.Now;
            // This constructor overload starts the timer at once, on the dispatcher of the thread
            // that first touches the class.
            timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, (s, e) => Check(), Dispatcher.CurrentDispatcher);
        }

        private static void Check()
        {
            Window main = Application.Current.MainWindow;
            if (locked || timeOut <= 0 || main == null || !main.IsVisible || (DateTime.Now - lastInput).TotalMinutes < timeOut)
            {
                return;
            }
            // ShowDialog runs a nested dispatcher loop in which the timer keeps ticking, so locked
            // stops those ticks from opening a second lock window.
            locked = true;
            new LockWindow() { Owner = main }.ShowDialog();
            // Restarts the idle clock, so the next lock needs a full TimeOut after unlocking.
            lastInput = DateTime.Now;
            locked = false;
        }

        /// <summary>
        /// 锁定窗口：模态，只有输入登录时的密码（UserInfo.Pwd）才能关闭
        /// </summary>
        private class LockWindow : Window
        {
            private PasswordBox txtPwd = new PasswordBox() { Height = 26, Margin = new Thickness(0, 8, 0, 12) };
            private bool unlocked;

            public LockWindow()
            {
                Title = "系统锁定";
                Width = 300;
                Height = 170;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Button ok = new Button() { Content = "解 锁", Width = 80, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
                ok.Click += (s, e) => Unlock();
                StackPanel panel = new StackPanel() { Margin = new Thickness(20, 12, 20, 12) };
                panel.Children.Add(new TextBlock() { Text = "系统已锁定，请输入登录密码：" });
                panel.Children.Add(txtPwd);
                panel.Children.Add(ok);
                Content = panel;
                Loaded += (s, e) => txtPwd.Focus();
                // Cancels every close, including the title-bar button, until a correct password
                // has set unlocked.
                Closing += (s, e) => e.Cancel = !unlocked;
            }

            private void Unlock()
            {
                // The typed text is trimmed, then compared with the logged-in user's password.
                if (txtPwd.Password.Trim() != UserInfoProvider.User.Pwd)
                {
                    txtPwd.Password = "";
                    PopupManager.ShowDialog("密码不正确！", PopupStyle.Warning, "提示");
                    return;
                }
                unlocked = true;
                Close();
            }
        }
    }
}
