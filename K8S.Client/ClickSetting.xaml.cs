/*
 * Edits SystemConfig.ClickCount through three radio buttons: the constructor checks the button
 * matching the current value, and Ok writes the chosen value back and closes the dialog with true.
 */
using System.Windows;
using K8S.Model;

namespace K8S.Client
{
    /// <summary>
    /// 闪电交易设置：SystemConfig.ClickCount 0 禁止，1 单击，2 双击
    /// </summary>
    public partial class ClickSetting : Window
    {
        public ClickSetting()
        {
            InitializeComponent();
            rb0.IsChecked = SystemConfig.ClickCount == 0;
            rb1.IsChecked = SystemConfig.ClickCount == 1;
            rb2.IsChecked = SystemConfig.ClickCount == 2;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than rb0 or rb1 being checked maps to 2, including no button checked.
            SystemConfig.ClickCount = rb0.IsChecked == true ? 0 : rb1.IsChecked == true ? 1 : 2;
            this.DialogResult = true;
        }
    }
}
