using System.Windows;
using System.Windows.Controls;
using K8S.Controls;
using K8S.Common;
using K8S.Model;
using K8S.Model.DataModel;

namespace K8S.Products
{
    /// <summary>
    /// MarketOrderList1.xaml 的交互逻辑
    /// </summary>
    public partial class MarketOrderList1 : AvalonDock.Layout.LayoutDocument
    {
        /// <summary>
        /// Single shared instance, built on first use and reused after.
        /// </summary>
        private static MarketOrderList1 page;

        public static MarketOrderList1 GetSingle()
        {
            if (page == null)
                page = new MarketOrderList1();

            return page;
        }

        private UserInfo user = UserInfoProvider.User;

        private MarketOrderList1()
        {
            InitializeComponent();
            Title = "在手订单";
            // Rows come from the same shared order list as the main order panel.
            dgOrder.ItemsSource = MarketOrderInfoProvider.OrderList;
        }

    }
}
