/*
 * A modal order-entry window holds two order panels, market and entrust, and shows one at a time
 * when one of two header borders is clicked. CreateOrderManager opens the window as a dialog
 * centered on the application's main window, after it checks that trading is allowed. Both
 * constructors set this window as each panel's ParentWindow and bind the short-name text to the
 * current user. The product overload also preselects that product in both panels.
 */
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace K8S.Orders
{
    /// <summary>
    /// Interaction logic for CreateOrder.xaml
    /// </summary>
    public partial class CreateOrder :BaseForm
    {

        /// <summary>
        /// Gray highlight for the selected tab border; the other tab's background is set to null.
        /// </summary>
        SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0xff, 0x7f, 0x7f, 0x7f));

        public CreateOrder()
        {
            InitializeComponent();
            this.CanResize = false;
            marketOrder.ParentWindow = this;
            entrustOrder.ParentWindow = this;
            txtShortName.DataContext = UserInfoProvider.User;
        }

        public CreateOrder(ProductInfo product, OrderType orderType = OrderType.Market)
        {
            InitializeComponent();
            this.CanResize = false;
            txtShortName.DataContext = UserInfoProvider.User;
            marketOrder.ParentWindow = this;
            entrustOrder.ParentWindow  = this;
            // The product is given to both panels, so it stays selected whichever tab the user
            // switches to.
            marketOrder.SetSelectedProduct(product);
            entrustOrder.SetSelectedProduct(product);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void order_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked border's Tag chooses the tab: "market" shows the market panel, and any
            // other value shows the entrust panel.
            string type = (sender as Border).Tag.ToString();
            if (type == "market")
            {
                borderMarket.Background = brush;
                borderEntrust.Background = null;
                marketOrder.Visibility = System.Windows.Visibility.Visible;
                entrustOrder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                borderEntrust.Background = brush;
                borderMarket.Background = null;
                marketOrder.Visibility = System.Windows.Visibility.Collapsed;
                entrustOrder.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }

    public class CreateOrderManager
    {
        public static void Create()
        {
            UserInfo user = UserInfoProvider.User;

            // AllowTrade is compared as the string "true"; for any other value the method returns
            // without a message.
            if (user.AllowTrade == "true")
            {
                // If no product has IsBuy equal to "true", a warning dialog is shown and no window
                // opens.
                if (ProductInfoProvider.ProductList.Where(p => p.IsBuy == "true").Count() <= 0)
                {
                    PopupManager.ShowDialog("当前无可交易产品！", PopupStyle.Warning, "警告");
                    return;
                }
                CreateOrder window = new CreateOrder();
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks here until the order window is closed.
                window.ShowDialog();
            }
        }

        public static void Create(ProductInfo product)
        {
            // A null product returns silently; a product whose IsBuy is not "true" gets an
            // information dialog instead of the window.
            if (product == null)
            {
                return;
            }

            if (product.IsBuy != "true")
            {
                PopupManager.ShowDialog("当前产品不可交易！", PopupStyle.Information, "提示！");
                return;
            }

            CreateOrder window = new CreateOrder(product, OrderType.Market);
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

    }
}
