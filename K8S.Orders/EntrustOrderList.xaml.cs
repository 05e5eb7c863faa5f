/*
 * Shows the signed-in user's pending entrust orders in a grid and keeps them current by polling
 * the server in the background. A single shared page instance is created through GetSingle, and
 * its constructor starts a BackgroundWorker. The worker calls GetData repeatedly, with a pause
 * between calls. GetData removes rows whose IDs the server no longer returns, refreshes rows it
 * already holds with the latest product prices, and appends new ones. Every change to the bound
 * collection is marshalled onto the UI dispatcher. Clicks on the page open the modify, detail,
 * close-all, column-settings and new-order dialogs, or send a cancel request for one order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;

namespace K8S.Orders
{
    /// <summary>
    /// EntrustOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class EntrustOrderList
    {
        #region 属性字段

        /// <summary>
        /// Polling worker; set to null by worker_DoWork once it honours a cancellation request.
        /// </summary>
        BackgroundWorker worker;
        /// <summary>
        /// Bound to dgOrder as its ItemsSource, so items may only be added or removed on the UI
        /// thread, which is why GetData wraps every change in Dispatcher.Invoke.
        /// </summary>
        ObservableCollection<EntrustOrderInfo> orderList = new ObservableCollection<EntrustOrderInfo>();
        /// <summary>
        /// Order IDs from the latest server response; any row whose OrderID is missing from this
        /// list is removed on the same pass.
        /// </summary>
        List<string> idList = new List<string>();

        /// <summary>
        /// Captured once when the page is built; GetData queries orders for this user's ID and
        /// reads its AllowTrade flag.
        /// </summary>
        readonly UserInfo user = UserInfoProvider.User;
        /// <summary>
        /// Set to true when the current server record matches a row already in orderList, so that
        /// no duplicate row is added for it.
        /// </summary>
        private bool exists;
        /// <summary>
        /// Working values for the price-gap calculation inside the update lambda; they carry
        /// nothing from one record to the next.
        /// </summary>
        private float buy;
        private float sell;
        private float point;
        private float offset;

        /// <summary>
        /// Normal and hover row backgrounds for each skin; the "MouseOut" brushes are the resting
        /// colour that rows return to.
        /// </summary>
        SolidColorBrush DataGridRowMouseOutBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255, 59, 59, 59));
        SolidColorBrush DataGridRowMouseEnterBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));
        SolidColorBrush DataGridRowMouseOutBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 29, 47, 97));
        SolidColorBrush DataGridRowMouseEnterBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 44, 72, 149));

        /// <summary>
        /// The one live instance; LayoutDocument_Closing clears it so the next GetSingle call
        /// builds a fresh page with a new worker.
        /// </summary>
        private static EntrustOrderList page;

        #endregion

        #region 构造函数

        /// <summary>
        /// Skin-change hook that anyone can call; it does nothing while no page is open.
        /// </summary>
        public static void ChangeBackground()
        {
            if (page != null)
            {
                page.ChangeBrush();
            }
        }
        /// <summary>
        /// Resets every row to the resting brush of the current skin on the UI thread; skin values
        /// other than "Blue" and "Black" leave the rows as they are.
        /// </summary>
        internal void ChangeBrush()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (SystemConfig.Skin == "Blue")
                {
                    foreach (var item in orderList)
                    {
                        item.DataGridRowBackground = DataGridRowMouseOutBg_BlueSkin;
                    }
                }
                else if (SystemConfig.Skin == "Black")
                {
                    foreach (var item in orderList)
                    {
                        item.DataGridRowBackground = DataGridRowMouseOutBg_BlackSkin;
                    }
                }
            }));
        }
        /// <summary>
        /// Returns the open page if there is one, otherwise builds a new one; the constructor is
        /// private, so this is the only way to get an instance.
        /// </summary>
        public static EntrustOrderList GetSingle()
        {
            if (page == null)
            {
                page = new EntrustOrderList();
            }
            return page;
        }

        /// <summary>
        /// Marks the menu item as checked, binds the grid and then starts polling at once, so the
        /// first GetData call runs during construction.
        /// </summary>
        private EntrustOrderList()
        {
            InitializeComponent();
            UIElements.ItemEnOrder.IsChecked = true;
            borderBulk.DataContext = UserInfoProvider.User;
            Title = "委托订单";
            // Binding happens before the worker starts, so rows added by the first poll appear
            // straight away.
            dgOrder.ItemsSource = orderList;

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            // The worker is brand new at this point, so IsBusy is false and the worker always
            // starts here.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }
        #endregion

        #region 接收报价
        /// <summary>
        /// Runs on a thread-pool thread until the page is closed: one GetData call, then a sleep of
        /// SystemConfig.SleepInterval, over and over.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Cancellation is checked once per cycle, so after CancelAsync the loop can still
                // finish the GetData call and sleep already in progress.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    worker.Dispose();
                    worker = null;
                    return;
                }
                // An exception from one poll is swallowed so that the loop keeps running and the
                // next cycle tries again.
                try
                {
                    GetData();
                }
                catch (Exception) { }
                Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        /// <summary>
        /// One poll: fetches up to 10000 orders on page 1 for the user and brings orderList into
        /// line with them by removing, updating and adding rows.
        /// </summary>
        private void GetData()
        {
            idList.Clear();
            string r = HttpHelper.DownloadString("Order", "Query5909", new
            {
                UID = user.ID,
                PageIndex = 1,
                PageSize = 10000,
                Platform = SystemConfig.PlatformName
            });
            // An empty response, an unsuccessful result, or a missing Content or Result each end
            // the poll without touching the grid, so the rows already shown stay in place.
            if (string.IsNullOrEmpty(r))
            {
                return;
            }
            JsonResult jr = JsonHelper.DeserializeResult(r, InterfaceType.API);
            if (jr == null || jr.Success != "true")
            {
                return;
            }
            JToken content = jr.Content;
            if (content == null)
            {
                return;
            }
            JToken resultRecords = content["Result"];
            if (resultRecords == null)
            {
                return;
            }

            // The ID list is built from every record, including those whose product is unknown, so
            // such orders are kept in the grid if a row for them already exists.
            idList = resultRecords.Select(p => p["ID"] + "").ToList();
            #region 删除完成委托单
            // ToList takes a snapshot so that rows can be removed from orderList without changing
            // the sequence being enumerated.
            foreach (var order in orderList.Where(p => !idList.Contains(p.OrderID)).ToList())
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    orderList.Remove(order);
                }));
            }
            #endregion

            #region 更新或新增委托单
            // Each record either refreshes the row with the same ID or becomes a new row; in both
            // cases its prices come from the product cache.
            foreach (var item in resultRecords)
            {
                #region 新增
                exists = false;
                // Records whose ProductID is not found in the product cache are skipped
                // completely: no update and no new row.
                ProductInfo product = ProductInfoProvider.GetProductById(item["ProductID"] + "");
                if (product != null)
                {
                    foreach (var order in orderList)
                    {
                        // Linear search by ID; the break after the match stops the search once one
                        // row has been updated.
                        if (item["ID"] + "" == order.OrderID)
                        {
                            exists = true;
                            // Invoke is synchronous, so the row has been updated on the UI thread
                            // before the loop continues.
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                order.OrderID = item["ID"] + "";
                                order.OrderNumber = item["OrderNum"] + "";
                                order.OpenTime = item["CreateTime"] + "";
                                order.ProductID = item["ProductID"] + "";
                                order.LastReceiveTime = product.LastReceiveTime;
                                order.ProductName = item["ProductName"] + "";
                                order.OpenPrice = item["DeputePrice"] + "";
                                order.Deal = item["DealName"] + "";
                                order.OrderCount = item["OrderCount"] + "";
                                order.EntrustType = item["DeputeName"] + "";
                                order.Buy = product.Buy;
                                order.Sell = product.Sell;
                                order.ProfitSize = product.ProfitSize;
                                order.LossSize = product.LossSize;
                                order.ContractNumber = product.ContractNumber;
                                order.EntrustSize = product.EntrustSize;
                                order.Fixedly = product.Fixedly;

                                // A flag is "true" only when the server sends exactly "1"; any
                                // other value, or a missing one, gives "false", and the matching
                                // price is then shown as "--".
                                order.IsProfit = item["IsProfit"] + "" == "1" ? "true" : "false";
                                order.IsLoss = item["IsLoss"] + "" == "1" ? "true" : "false";
                                order.LossPrice = order.IsLoss == "true" ? (item["LossPrice"] + "") : "--";
                                order.ProfitPrice = order.IsProfit == "true" ? (item["ProfitPrice"] + "") : "--";

                                // The buy side is measured against the product's Buy price and
                                // every other Deal value against Sell; in both cases the gap is an
                                // absolute difference from the order's DeputePrice.
                                if (order.Deal == "买")
                                {
                                    buy = Converter.ToFloat(product.Buy, 0);
                                    offset = Math.Abs(buy - Converter.ToFloat(order.OpenPrice, 0));

                                    // The gap shown before this update is read first so the colour
                                    // can show its direction. For example, a previous Point of
                                    // "0.0040" and a new gap of 0.0045 turn the cell green; equal
                                    // gaps leave the colour unchanged.
                                    point = Converter.ToFloat(order.Point, 0);//上一价位的价差
                                    if (offset > point)
                                    {
                                        order.ColorPoint = "MediumSpringGreen";
                                    }
                                    else if (offset < point)
                                    {
                                        order.ColorPoint = "#FF450C";
                                    }
                                    // The gap is formatted to the product's Scale decimals, for
                                    // example 0.0045 with Scale 4 gives "0.0045", and it becomes
                                    // the baseline for the next poll.
                                    order.Point = offset.ToString("F" + product.Scale);
                                }
                                else
                                {
                                    // Same steps as the buy branch, but measured against the
                                    // product's Sell price.
                                    sell = Converter.ToFloat(product.Sell, 0);
                                    offset = Math.Abs(sell - Converter.ToFloat(order.OpenPrice, 0));

                                    point = Converter.ToFloat(order.Point, 0);//上一价位的价差
                                    if (offset > point)
                                    {
                                        order.ColorPoint = "MediumSpringGreen";
                                    }
                                    else if (offset < point)
                                    {
                                        order.ColorPoint = "#FF450C";
                                    }
                                    order.Point = offset.ToString("F" + product.Scale);
                                }
                            }));
                            break;
                        }
                    }
                    // A new row is built off the UI thread and only the Add call is marshalled,
                    // since a row that is not yet in the list is not bound to anything.
                    if (!exists)
                    {
                        EntrustOrderInfo order = new EntrustOrderInfo();
                        // New rows start in the second colour, because there is no earlier gap to
                        // compare against.
                        order.ColorPoint = "#FF450C";
                        // Any skin other than "Black" gets the Blue resting brush here.
                        order.DataGridRowBackground = SystemConfig.Skin == "Black" ? DataGridRowMouseOutBg_BlackSkin : DataGridRowMouseOutBg_BlueSkin;
                        order.OrderID = item["ID"] + "";
                        order.OrderNumber = item["OrderNum"] + "";
                        order.OpenTime = item["CreateTime"] + "";
                        order.ProductID = item["ProductID"] + "";
                        order.ProductName = item["ProductName"] + "";
                        order.OpenPrice = item["DeputePrice"] + "";
                        order.Deal = item["DealName"] + "";
                        order.IsProfit = item["IsProfit"] + "" == "1" ? "true" : "false";
                        order.IsLoss = item["IsLoss"] + "" == "1" ? "true" : "false";
                        order.LossPrice = order.IsLoss == "true" ? (item["LossPrice"] + "") : "--";
                        order.ProfitPrice = order.IsProfit == "true" ? (item["ProfitPrice"] + "") : "--";
                        order.OrderCount = item["OrderCount"] + "";
                        order.EntrustType = item["DeputeName"] + "";

                        order.Buy = product.Buy;
                        order.Fixedly = product.Fixedly;
                        order.Sell = product.Sell;
                        order.ProfitSize = product.ProfitSize;
                        order.LossSize = product.LossSize;
                        order.ContractNumber = product.ContractNumber;
                        order.EntrustSize = product.EntrustSize;
                        order.LastReceiveTime = product.LastReceiveTime;

                        if (order.Deal == "买")
                        {
                            // First gap, formatted with the product's Scale; the minus sign is
                            // stripped instead of calling Math.Abs.
                            order.Point = (Converter.ToFloat(product.Buy, 0) - Converter.ToFloat(order.OpenPrice, 0)).ToString("F" + product.Scale).Replace("-", "");
                        }
                        else
                        {
                            // Sell side example: Sell 10.5 and open price 11 give -0.5, which
                            // becomes "-0.50" with Scale 2 and then "0.50".
                            order.Point = (Converter.ToFloat(product.Sell, 0) - Converter.ToFloat(order.OpenPrice, 0)).ToString("F" + product.Scale).Replace("-", "");
                        }


                        // An order counts as actionable only when both the user and the product
                        // allow trading; borderCancel checks this flag before it sends a cancel
                        // request.
                        if (user.AllowTrade == "false")
                        {
                            order.IsSell = "false";
                        }
                        else if (product.IsSell == "false")
                        {
                            order.IsSell = "false";
                        }
                        else
                        {
                            order.IsSell = "true";
                        }
                        // Appends at the end of the list, so new orders appear in the order the
                        // server lists them after any rows that already exist.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            orderList.Add(order);
                        }));
                    }
                    #endregion
                }
                #endregion
            }
        }
        #endregion

        #region 点击事件

        /// <summary>
        /// Hover highlight: the brush is stored on the bound order rather than on the row, so it
        /// stays with the data item.
        /// </summary>
        private void DataGridRow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                var row = sender as System.Windows.Controls.DataGridRow;
                if (row != null)
                {
                    var order = row.Item as EntrustOrderInfo;
                    if (order != null)
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ?
                                DataGridRowMouseEnterBg_BlackSkin :
                                DataGridRowMouseEnterBg_BlueSkin;
                        }));
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Puts back the current skin's resting brush when the pointer leaves the row.
        /// </summary>
        private void DataGridRow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                var row = sender as System.Windows.Controls.DataGridRow;
                if (row != null)
                {
                    var order = row.Item as EntrustOrderInfo;
                    if (order != null)
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ?
                                DataGridRowMouseOutBg_BlackSkin :
                                DataGridRowMouseOutBg_BlueSkin;
                        }));
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// One handler for several buttons, chosen by the Border's Tag; for "modify" and "info" the
        /// order ID is read from the Tag of the child TextBlock. Unknown tags do nothing.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            if (border != null)
            {
                string tag = border.Tag.ToString();
                if (tag == "modify" || tag == "info")
                {
                    TextBlock content = border.Child as TextBlock;
                    if (content == null)
                    {
                        return;
                    }
                    string id = content.Tag.ToString();
                    var order = orderList.Where(p => p.OrderID == id).FirstOrDefault();
                    if (order == null)
                    {
                        return;
                    }

                    BaseForm f = null;
                    if (tag == "modify")
                    {
                        f = new ModifyEntrustOrder(order);
                    }
                    else
                    {
                        f = new EntrustOrderDetail(order);
                    }
                    if (f != null)
                    {
                        f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        f.Owner = Application.Current.MainWindow;
                        f.ShowDialog();
                    }
                }
                else if (tag == "close")
                {
                    UserInfo userInfo = UserInfoProvider.User;
                    // The close-all dialog opens only if the user may trade and use bulk ware and
                    // at least one product is sellable; otherwise the click does nothing.
                    if (userInfo.AllowTrade == "true" && userInfo.AllowBulkWare == "true")
                    {
                        int count = ProductInfoProvider.ProductList.Where(p => p.IsSell == "true").Count();
                        if (count > 0)
                        {
                            CloseOrders f = CloseOrders.GetSingle();
                            f.ShowDialog();
                        }
                    }
                }
                else if (tag == "column")
                {
                    // The dialog is given the grid itself, so it can work on dgOrder's columns.
                    ColumnSet f = new ColumnSet(dgOrder);
                    f.ShowDialog();
                }
                else if (tag == "order")
                {
                    // Opens the new-order window through the shared manager rather than a dialog
                    // owned by this page.
                    CreateOrderManager.Create();
                }
            }
        }

        /// <summary>
        /// Unchecks the menu item, asks the worker to stop, and clears the instance so that
        /// GetSingle builds a new page next time.
        /// </summary>
        private void LayoutDocument_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UIElements.ItemEnOrder.IsChecked = false;
            if (worker != null)
            {
                worker.CancelAsync();
            }
            page = null;
        }

        /// <summary>
        /// Cancels one order after several checks in turn: trading allowed, the user confirms, the
        /// order is found by the Border's Tag ID, and the order's IsSell is "true".
        /// </summary>
        private void borderCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UserInfoProvider.User.AllowTrade != "true")
            {
                return;
            }
            bool? cr = ConfirmDialog.Show("确定要取消委托吗？", "提示");
            // A dialog closed without a choice returns null and counts as a refusal.
            if (cr == null || cr == false)
            {
                return;
            }
            string id = (sender as Border).Tag.ToString();
            var order = orderList.Where(p => p.OrderID == id).FirstOrDefault();
            if (order == null)
            {
                return;
            }
            if (order != null)
            {
                if (order.IsSell != "true")
                {
                    return;
                }
                // The request is sent asynchronously and only its outcome is reported in a popup;
                // the row itself disappears on a later poll once the server stops returning its
                // ID.
                HttpHelper.DownloadStringAsync("Order", "Query5904", new
                {
                    DelID = order.OrderID,
                    Platform = SystemConfig.PlatformName
                }, (s, ev) =>
                {
                    // A transport error and an empty body both produce the same generic failure
                    // popup; a server refusal shows the server's own message instead.
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                        return;
                    }
                    string r = Encoding.UTF8.GetString(ev.Result);
                    if (string.IsNullOrEmpty(r))
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                        return;
                    }
                    JsonResult jr = JsonHelper.DeserializeResult(r, InterfaceType.API);
                    if (jr != null)
                    {
                        if (jr.Success == "true")
                        {
                            PopupManager.ShowDialog("订单删除成功！", PopupStyle.Success, "成功");
                        }
                        else
                        {
                            PopupManager.ShowDialog(jr.Message, PopupStyle.Warning, "警告");
                        }
                    }
                    else
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                    }
                });
            }
        }

        /// <summary>
        /// Only a double click opens the detail dialog; the order ID comes from the TextBlock's
        /// Tag.
        /// </summary>
        private void cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                string orderid = (sender as TextBlock).Tag.ToString();
                var order = orderList.Where(p => p.OrderID == orderid).FirstOrDefault();
                if (order == null)
                {
                    return;
                }
                BaseForm f = new EntrustOrderDetail(order);
                if (f != null)
                {
                    f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    f.Owner = Application.Current.MainWindow;
                    f.ShowDialog();
                }
            }
        }
        #endregion
    }
}
