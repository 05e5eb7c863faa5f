/*
 * Holds no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace K8S.Controls
{
    /// <summary>
    /// 转圈的“加载中”提示，放在图表下面，图表隐藏（无数据）时露出来。
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
