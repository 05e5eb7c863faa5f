/*
 * Code-behind for a BaseForm warning window that closes as soon as its text block receives a left
 * mouse press.
 */
using System.Windows;
using System.Windows.Input;
using K8S.Base;

namespace K8S.Client
{
    /// <summary>WarnNote.xaml 的交互逻辑</summary>
    public partial class WarnNote : BaseForm
    {
        public WarnNote()
        {
            this.InitializeComponent();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
