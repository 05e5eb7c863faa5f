/*
 * Shows the newly registered account after sign-up. The window is dragged by its body, "login now"
 * closes it with true, and the close button either ends the program or only closes this window.
 */
using System.Windows;
using System.Windows.Input;

namespace K8S.Client
{
    /// <summary>
    /// 注册成功：显示新账号，“立即登录”返回 true
    /// </summary>
    public partial class RegistSuccess : Window
    {
        public RegistSuccess(string account)
        {
            InitializeComponent();
            txtAccount.Text = "您的账号：" + account;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer down as it runs; that exception is
            // swallowed.
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void Login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled so the event stops here.
            e.Handled = true;
            this.DialogResult = true;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // RegistWindow has closed before this opens, so when this is the last window the program ends.
            if (Application.Current.Windows.Count == 1)
            {
                Application.Current.Shutdown();
            }
            else
            {
                this.Close();
            }
        }
    }
}
