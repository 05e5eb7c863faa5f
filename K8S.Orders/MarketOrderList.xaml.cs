/*
 * Shows the signed-in user's market orders as a single dockable document whose grid is bound
 * directly to MarketOrderInfoProvider.OrderList, and turns mouse actions on that grid into dialogs
 * or server requests. Row hover handlers and ChangeBrush recolour rows by writing each OrderInfo's
 * DataGridRowBackground from brushes chosen by SystemConfig.Skin. Clicks on bordered cells are
 * routed by string tags, gated by the user's "true"/"false" permission strings and by
 * SystemConfig.ClickCount. Close and repeat-order actions post asynchronously through HttpHelper
 * and report every outcome through PopupManager.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using K8S.Base;
using K8S.Controls;
using K8S.Common;
using K8S.Model;
using K8S.Model.DataModel;
using K8S.Orders;
using System.IO;
using System.Net;

namespace K8S.Orders
{
    /// <summary>
    /// MarketOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class MarketOrderList : AvalonDock.Layout.LayoutDocument
    {
        /// <summary>
        /// Single shared instance; it is never set back to null, so closing the document does not
        /// make GetSingle build a new one.
        /// </summary>
        private static MarketOrderList page;

        /// <summary>
        /// Creates the page lazily on first call and returns that same instance afterwards.
        /// </summary>
        public static MarketOrderList GetSingle()
        {
            if (page == null)
                page = new MarketOrderList();

            return page;
        }

        /// <summary>
        /// Holds the User reference read when the page was constructed; the other handlers read
        /// UserInfoProvider.User again on each call, but borderClose_MouseEnter uses this field.
        /// </summary>
        private UserInfo user = UserInfoProvider.User;
        /// <summary>
        /// Row backgrounds: each skin has one brush for the normal state and a lighter one for the
        /// hovered row.
        /// </summary>
        private SolidColorBrush DataGridRowMouseOutBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255, 59, 59, 59));
        private SolidColorBrush DataGridRowMouseEnterBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));
        private SolidColorBrush DataGridRowMouseOutBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 29, 47, 97));
        private SolidColorBrush DataGridRowMouseEnterBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 44, 72, 149));

        /// <summary>
        /// Private so instances come only from GetSingle; it also ticks the matching menu item,
        /// which LayoutDocument_Closing unticks.
        /// </summary>
        private MarketOrderList()
        {
            InitializeComponent();
            UIElements.ItemMarketOrder.IsChecked = true;
            Title = "在手订单";
            dgOrder.ItemsSource = MarketOrderInfoProvider.OrderList;
            borderBulk.DataContext = UserInfoProvider.User;
        }

        /// <summary>
        /// 外接调用，修改颜色
        /// </summary>
        public static void ChangeBackground()
        {
            // Does nothing if the page has never been opened, so callers need not check whether it
            // exists.
            if (page != null)
                page.ChangeBrush();
        }

        /// <summary>
        /// 修改颜色
        /// </summary>
        internal void ChangeBrush()
        {
            // Dispatcher.Invoke runs the loop on the UI thread and waits for it, so callers on
            // other threads can use it. Only the "Blue" and "Black" skins are handled; any other
            // value leaves every row's background unchanged.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (SystemConfig.Skin == "Blue")
                {
                    foreach (OrderInfo p in MarketOrderInfoProvider.OrderList)
                    {
                        p.DataGridRowBackground = DataGridRowMouseOutBg_BlueSkin;
                    }
                }
                else if (SystemConfig.Skin == "Black")
                {
                    foreach (OrderInfo p in MarketOrderInfoProvider.OrderList)
                    {
                        p.DataGridRowBackground = DataGridRowMouseOutBg_BlackSkin;
                    }
                }
            }));
        }

        /// <summary>
        /// Highlights the hovered row by changing its OrderInfo rather than the row itself. Any
        /// skin other than "Black" gets the blue brush, and any exception is swallowed so a failed
        /// hover never reaches the user.
        /// </summary>
        private void DataGridRow_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow dr = sender as DataGridRow;
                if (dr != null)
                {
                    OrderInfo order = dr.Item as OrderInfo;
                    if (order != null)
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ? DataGridRowMouseEnterBg_BlackSkin : DataGridRowMouseEnterBg_BlueSkin;
                        }));
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Mirror of DataGridRow_MouseEnter that restores the normal brush for the current skin.
        /// </summary>
        private void DataGridRow_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow dr = sender as DataGridRow;
                if (dr != null)
                {
                    OrderInfo order = dr.Item as OrderInfo;
                    if (order != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ? DataGridRowMouseOutBg_BlackSkin : DataGridRowMouseOutBg_BlueSkin;
                        }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Routes clicks by the border's Tag: "modify" and "info" open a dialog for one order,
        /// "column" opens column settings for the grid, "close" opens the bulk close dialog and
        /// "order" starts a new order.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                // Here the border's Tag holds the action and the child TextBlock's Tag holds the
                // order ID; borderQuickTrade_MouseLeftButtonDown uses the reverse layout.
                string tag = border.Tag.ToString();
                if (tag == "modify" || tag == "info")
                {
                    UserInfo user = UserInfoProvider.User;
                    if (user.AllowTrade != "true")
                        return;
                    TextBlock tb = border.Child as TextBlock;
                    if (tb == null)
                        return;
                    string id = tb.Tag.ToString();
                    OrderInfo order = MarketOrderInfoProvider.OrderList.Where(p => p.OrderID == id).FirstOrDefault();
                    if (order == null)
                        return;
                    // Only orders whose IsSell is "true" open a dialog; others are ignored
                    // silently, as are users whose AllowTrade is not "true".
                    if (order.IsSell != "true")
                        return;
                    
                    BaseForm dialog = null;
                    if (tag == "modify")
                        dialog = new ModifyMarketOrder(order);
                    else
                        dialog = new MarketOrderDetail(order);
                    if (dialog != null)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.ShowDialog();
                    }
                }
                else if (tag == "column")
                {
                    ColumnSet column = new ColumnSet(dgOrder);
                    column.ShowDialog();
                }
                else if (tag == "close")
                {
                    UserInfo user = UserInfoProvider.User;
                    // The bulk close dialog opens only when both permissions are "true" and at
                    // least one product in ProductList has IsSell "true"; in any other case the
                    // click does nothing.
                    if (user.AllowTrade == "true" && user.AllowBulkWare == "true")
                    {
                        int count =
                            ProductInfoProvider
                            .ProductList
                            .Where(p => p.IsSell == "true")
                            .Count();
                        if (count > 0)
                        {
                            CloseOrders dialog = CloseOrders.GetSingle();
                            dialog.ShowDialog();
                        }
                    }
                }
                else if (tag == "order")
                {
                    CreateOrderManager.Create();
                }
            }
        }

        /// <summary>
        /// Sets the border's own cursor from the click mode: 0, or a user without flash trading,
        /// gets Cursor0. Values of ClickCount other than 0, 1 or 2 leave the cursor as it was.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            if (bd != null)
            {
                UserInfo user = UserInfoProvider.User;
                if (user.AllowFlashTrade != "true" || SystemConfig.ClickCount == 0)
                    bd.Cursor = SystemConfig.Cursor0;
                else if (SystemConfig.ClickCount == 1)
                    bd.Cursor = SystemConfig.Cursor1;
                else if (SystemConfig.ClickCount == 2)
                    bd.Cursor = SystemConfig.Cursor2;
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            if (bd != null)
            {
                // Clears the application-wide cursor override that borderClose_MouseEnter may have
                // set.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sets Mouse.OverrideCursor, which affects the whole application until Border_MouseLeave
        /// clears it, and a tooltip telling whether one or two clicks trigger the flash close.
        /// </summary>
        private void borderClose_MouseEnter(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            if (bd != null)
            {
                if (user.AllowFlashTrade != "true" || SystemConfig.ClickCount == 0)
                {
                    Mouse.OverrideCursor = null;
                    bd.ToolTip = "平仓";
                }
                else
                {
                    string close = bd.Tag.ToString();
                    if (SystemConfig.ClickCount ==1)
                    {
                        Mouse.OverrideCursor = SystemConfig.Cursor1;
                        bd.ToolTip = "单击闪电平仓";
                    }
                    else if (SystemConfig.ClickCount == 2)
                    {
                        Mouse.OverrideCursor = SystemConfig.Cursor2;
                        bd.ToolTip = "双击闪电平仓";
                    }
                }
            }
        }

        /// <summary>
        /// Handles quick-trade cells: "close" closes or shows one order, "same" and "opposite" ask
        /// the server to repeat the order with type 1 or 2.
        /// </summary>
        private void borderQuickTrade_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UserInfo user = UserInfoProvider.User;
            if (user.AllowTrade != "true")
                return;
            Border border = sender as Border;
            // Order ID comes from the border's Tag and the action from the child TextBlock's Tag.
            string orderId = border.Tag.ToString();
            TextBlock tb = border.Child as TextBlock;
            if (tb == null)
                return;
            string action = tb.Tag.ToString();
            OrderInfo order=
                MarketOrderInfoProvider.OrderList
                .Where(p => p.OrderID == orderId)
                .FirstOrDefault();
            if (order == null)
                return;
            if (action == "close")
            {
                if (order.IsSell != "true")
                    return;
                // Without flash trading the detail dialog opens on every click. Otherwise the
                // action fires only when WPF's running click count equals the setting: with
                // ClickCount 2, the first click of a double click (count 1) does nothing and the
                // second (count 2) closes the order.
                if (SystemConfig.ClickCount == 0 || UserInfoProvider.User.AllowFlashTrade != "true")
                {
                    MarketOrderDetail dialog = new MarketOrderDetail(order);
                    if (dialog != null)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.ShowDialog();
                    }
                }
                else if (e.ClickCount == SystemConfig.ClickCount)
                    CloseOrder(order);
            }
            else if (action == "same")
            {
                // With click mode 0 these actions return before the permission check, so no popup
                // is shown.
                if (SystemConfig.ClickCount == 0)
                    return;
                if (user.AllowTwowayTrade != "true")
                {
                    PopupManager.ShowDialog("该功能只对指定用户开放使用！", PopupStyle.Information, "提示");
                    return;
                }
                if (e.ClickCount == SystemConfig.ClickCount)
                    CreateRepeatOrder(order.OrderID, 1);
            }
            else if (action == "opposite")
            {
                if (SystemConfig.ClickCount == 0)
                    return;
                if (user.AllowReverseTrade != "true")
                {
                    PopupManager.ShowDialog("该功能只对指定用户开放使用！", PopupStyle.Information, "提示");
                    return;
                }
                if (e.ClickCount == SystemConfig.ClickCount)
                    CreateRepeatOrder(order.OrderID, 2);
            }
        }

        /// <summary>
        /// Sends the order ID, the type (1 from "same", 2 from "opposite") and the platform name;
        /// the result only produces a popup and does not refresh any list.
        /// </summary>
        private void CreateRepeatOrder(string orderid, int ordertype)
        {
            HttpHelper.DownloadStringAsync("Order", "Query5713", new
            {
                ID = orderid,
                OrderType = ordertype,
                MarketType = SystemConfig.PlatformName
            }, new UploadDataCompletedEventHandler((s, ev) =>
            {
                // Failure paths (transport error, empty body, unparseable JSON) all show the same
                // message; a parsed reply whose Success is not "true" shows the server's own
                // Message instead.
                if (HttpHelper.ExceptionOccur(ev))
                {
                    PopupManager.ShowDialog("出现错误，订单创建失败！", PopupStyle.Warning, "警告");
                    return;
                }
                string result = Encoding.UTF8.GetString(ev.Result);
                if (string.IsNullOrEmpty(result))
                {
                    PopupManager.ShowDialog("出现错误，订单创建失败！", PopupStyle.Warning, "警告");
                    return;
                }
                // Success is compared as the string "true", matching the other string flags in
                // this file.
                JsonResult jresult = JsonHelper.DeserializeResult(result, InterfaceType.API);
                if (jresult != null)
                {
                    if (jresult.Success == "true")
                    {
                        PopupManager.ShowDialog("订单创建成功！", PopupStyle.Success, "成功");
                    }
                    else
                    {
                        PopupManager.ShowDialog(jresult.Message, PopupStyle.Warning, "警告");
                    }
                }
                else
                {
                    PopupManager.ShowDialog("出现错误，订单创建失败！", PopupStyle.Warning, "警告");
                }
            }));
        }

        /// <summary>
        /// 订单平仓
        /// </summary>
        private void CloseOrder(OrderInfo order)
        {
            // Sends the order's current price and its last receive time, formatted with a 24-hour
            // clock and no time zone, together with closeType 1.
            HttpHelper.DownloadStringAsync("Order", "Query5705", new
            {
                curPrice = order.NowPrice,
                queryTime = order.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ticketNumber = order.OrderID,
                closeType = 1,
                platform = SystemConfig.PlatformName
            }, new UploadDataCompletedEventHandler((s, ev) =>
               {
                   if (HttpHelper.ExceptionOccur(ev))
                   {
                       PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                       return;
                   }

                   string result = Encoding.UTF8.GetString(ev.Result);
                   if (string.IsNullOrEmpty(result))
                   {
                       PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                       return;
                   }

                   JsonResult jresult = JsonHelper.DeserializeResult(result, InterfaceType.API);
                   if (jresult != null)
                   {
                       if (jresult.Success == "true")
                       {
                           PopupManager.ShowDialog("平仓成功！", PopupStyle.Success, "成功");
                           // Only a successful close refreshes the history list; failures leave it
                           // unchanged.
                           HistoryOrderList.Refresh();
                       }
                       else
                       {
                           PopupManager.ShowDialog(jresult.Message, PopupStyle.Warning, "警告");
                       }
                   }
                   else
                   {
                       PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                   }
               }));
        }

        /// <summary>
        /// 关闭处理
        /// </summary>
        private void LayoutDocument_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Keeps the menu item's check state in step with the document; the singleton instance
            // stays alive after closing.
            UIElements.ItemMarketOrder.IsChecked = false;
        }

        private void cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the detail dialog only on a double click, whatever SystemConfig.ClickCount is
            // set to.
            if (e.ClickCount == 2)
            {
                // Expects the sender to be a TextBlock whose Tag holds the order ID; as in the
                // other handlers, orders whose IsSell is not "true" are ignored.
                string orderid = (sender as TextBlock).Tag.ToString();
                OrderInfo order =
                    MarketOrderInfoProvider.OrderList
                    .Where(p => p.OrderID == orderid)
                    .FirstOrDefault();
                if (order == null)
                    return;
                if (order.IsSell != "true")
                    return;
                BaseForm dialog = new MarketOrderDetail(order);
                if (dialog != null)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();
                }
            }
        }
    }
}
