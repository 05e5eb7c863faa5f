/*
 * Passes a click on a colour cell straight on through ColorGridClick, with the cell as sender, so
 * the host reads the chosen brush or the custom marker from it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace K8S.Controls
{
    /// <summary>
    /// 颜色格子：点一格引发 ColorGridClick，sender 是该格 TextBlock（背景为 SolidColorBrush，
    /// “自定义...”格的 Tag 为 "SelfDef"）。
    /// </summary>
    public partial class ColorSelector : UserControl
    {
        public event MouseButtonEventHandler ColorGridClick;

        public ColorSelector()
        {
            InitializeComponent();
        }

        private void Cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ColorGridClick != null)
            {
                ColorGridClick(sender, e);
            }
        }
    }
}
