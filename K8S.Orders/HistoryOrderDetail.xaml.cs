/*
 * Read-only dialog for a HistoryOrderInfo that cannot be resized; it binds the order as its
 * DataContext and closes when its TextBlock is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Base;
using K8S.Model.DataModel;

namespace K8S.Orders
{
    /// <summary>
    /// HistoryOrderDetail.xaml 的交互逻辑
    /// </summary>
    public partial class HistoryOrderDetail : BaseForm
    {
        public HistoryOrderDetail(HistoryOrderInfo order)
        {
            InitializeComponent();
            this.CanResize = false;
            this.DataContext = order;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
