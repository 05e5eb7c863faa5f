/*
 * Modal message box with an icon coloured by PopupStyle. In confirm mode it shows OK and Cancel;
 * otherwise only OK is shown. The box is owned by whichever application window is active, or is
 * centred on screen when none is. Show uses confirm mode, and PopupManager uses the OK-only form.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using K8S.Base;

namespace K8S.Controls
{
    /// <summary>
    /// 确认框；PopupManager 也用它显示只有“确定”的消息框。
    /// </summary>
    public partial class ConfirmDialog : BaseForm
    {
        internal ConfirmDialog(string message, string title, PopupStyle style, bool confirm)
        {
            InitializeComponent();
            Title = txtTitle.Text = title;
            txtMessage.Text = message;
            if (!confirm)
            {
                borderCancel.Visibility = Visibility.Collapsed;
            }
            // Success gets a check mark, and Information gets a question mark when confirming or
            // "i" otherwise. Every other style falls to the exclamation mark.
            switch (style)
            {
                case PopupStyle.Success:
                    txtIcon.Text = "✓";
                    borderIcon.Background = new SolidColorBrush(Color.FromRgb(0x3C, 0xB3, 0x71));
                    break;
                case PopupStyle.Information:
                    txtIcon.Text = confirm ? "?" : "i";
                    borderIcon.Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x7B, 0xD6));
                    break;
                default:
                    txtIcon.Text = "!";
                    borderIcon.Background = new SolidColorBrush(Color.FromRgb(0xE6, 0xA2, 0x3C));
                    break;
            }
            Owner = ActiveWindow();
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 确认返回 true，取消或关闭返回 false。
        /// </summary>
        public static bool? Show(string message, string title)
        {
            return new ConfirmDialog(message, title, PopupStyle.Information, true).ShowDialog();
        }

        internal static Window ActiveWindow()
        {
            // Null when no window of this application is active, for example while the program is
            // in the background.
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        private void Ok_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Setting DialogResult closes the modal window, and the value becomes what ShowDialog
            // returns.
            DialogResult = true;
        }

        private void Cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
        }
    }
}
