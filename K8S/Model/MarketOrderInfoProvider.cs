/*
 * Keeps an observable list of the user's open orders in step with the server. Start runs a
 * background loop that fetches the order list, removes rows whose ID the answer no longer holds,
 * then updates matching rows in place and appends new ones, sleeping SystemConfig.SleepInterval
 * between passes. Adding and removing rows goes through the application dispatcher, while field
 * updates on existing rows happen on the worker thread. A row's current price, trade permission
 * and sizes come from ProductInfoProvider's quote when that provider knows the product.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using K8S.Common;
using K8S.Model.DataModel;
using Newtonsoft.Json.Linq;

namespace K8S.Model
{
    /// <summary>
    /// The user's open market orders (在手订单): a background loop polls Order/Query5709 and keeps
    /// OrderList current. Rows are added and removed on the UI thread and updated in place with the
    /// product's live quote.
    /// </summary>
    public static class MarketOrderInfoProvider
    {
        /// <summary>
        /// Bound to the UI, so items are only added or removed through the dispatcher: an
        /// ObservableCollection raises its change events on the thread that changes it.
        /// </summary>
        public static ObservableCollection<OrderInfo> OrderList = new ObservableCollection<OrderInfo>();
        private static BackgroundWorker worker;

        /// <summary>
        /// Frozen brushes can be shared across threads, so rows built on the worker thread can pass
        /// them to UI bindings.
        /// </summary>
        private static Brush rowBrushBlack = Frozen(Color.FromArgb(255, 59, 59, 59));
        private static Brush rowBrushBlue = Frozen(Color.FromArgb(255, 29, 47, 97));

        public static void Start()
        {
            if (worker != null)
            {
                return;
            }
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerAsync();
        }

        private static Brush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Never returns. An exception in a pass is swallowed and the loop sleeps before trying
        /// again, so it runs for the life of the process.
        /// </summary>
        static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // A failed pass leaves the list as it is until the next one.
                try
                {
                    GetData();
                }
                catch (Exception) { }
                Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        private static void GetData()
        {
            UserInfo user = UserInfoProvider.User;
            // Only page 1 with PageSize 10000 is requested, so the list holds at most the first
            // 10000 records the server returns.
            string r = HttpHelper.DownloadString("Order", "Query5709", new { UID = user.ID, PageIndex = 1, PageSize = 10000, Platform = SystemConfig.PlatformName });
            JsonResult jr = JsonHelper.DeserializeResult(r, InterfaceType.API);
            // A failed or empty answer leaves the current rows as they are rather than clearing
            // them.
            if (jr == null || jr.Success != "true" || jr.Content == null)
            {
                return;
            }
            JToken records = jr.Content["Result"];
            if (records == null)
            {
                return;
            }

            // 删除已平仓订单
            List<string> ids = records.Select(p => p["ID"] + "").ToList();
            // Removal iterates over a ToList snapshot, so OrderList is not enumerated while rows
            // are removed from it. IDs are compared as text.
            foreach (OrderInfo order in OrderList.Where(p => !ids.Contains(p.OrderID)).ToList())
            {
                // Invoke blocks the worker until the UI thread has removed the row, so the lookups
                // below already see the shorter list.
                Application.Current.Dispatcher.Invoke(new Action(() => OrderList.Remove(order)));
            }

            // 更新或新增订单
            foreach (JToken item in records)
            {
                string id = item["ID"] + "";
                // Rows are matched by ID text. An ID that appears twice in the answer updates the
                // same row twice instead of adding two rows.
                OrderInfo order = OrderList.FirstOrDefault(p => p.OrderID == id);
                bool add = order == null;
                if (add)
                {
                    Brush brush = SystemConfig.Skin == "Black" ? rowBrushBlack : rowBrushBlue;
                    // The skin's brush is chosen only when a row is created, so a later skin
                    // change does not recolour existing rows.
                    order = new OrderInfo { OrderID = id, DataGridRowBackground = brush, DataGridRowBackground1 = brush };
                }
                // A missing field gives an empty string, because a null token concatenated with ""
                // is "".
                order.ProductID = item["ProductID"] + "";
                order.ProductName = item["ProductName"] + "";
                order.Deal = item["DealName"] + "";
                order.OrderCount = item["OrderCount"] + "";
                order.OpenPrice = item["OpenPrice"] + "";
                // A flag counts as set only when it arrives as "1". Anything else, including a
                // missing field, becomes "false".
                order.IsProfit = item["IsProfit"] + "" == "1" ? "true" : "false";
                order.IsLoss = item["IsLoss"] + "" == "1" ? "true" : "false";
                order.ProfitPrice = item["ProfitPrice"] + "";
                order.LossPrice = item["LossPrice"] + "";
                order.ProfitAndLoss = item["ProfitAndLoss"] + "";
                order.NetProfit = item["NetProfit"] + "";

                // A buy closes at the product's sell price, a sell at its buy price; without the
                // product's quote the server's price is shown and the order cannot be closed.
                ProductInfo product = ProductInfoProvider.GetProductById(order.ProductID);
                if (product != null)
                {
                    order.Buy = product.Buy;
                    order.Sell = product.Sell;
                    order.ProfitSize = product.ProfitSize;
                    order.LossSize = product.LossSize;
                    order.ContractNumber = product.ContractNumber;
                    // Any Deal text other than 买 is treated as a sell and shows the product's Buy
                    // price.
                    order.NowPrice = order.Deal == "买" ? product.Sell : product.Buy;
                    order.LastReceiveTime = product.LastReceiveTime;
                    // Closing is allowed only when the user may trade and the product is open for
                    // selling, each checked as the exact text "true".
                    order.IsSell = user.AllowTrade == "true" && product.IsSell == "true" ? "true" : "false";
                }
                else
                {
                    // ProfitSize, LossSize, ContractNumber, Buy, Sell and LastReceiveTime keep
                    // whatever an earlier pass set, or their defaults on a new row.
                    order.NowPrice = item["NowPrice"] + "";
                    order.IsSell = "false";
                }
                if (add)
                {
                    // The row is fully filled before it is added, so the UI never shows a new
                    // order with half of its fields set.
                    Application.Current.Dispatcher.Invoke(new Action(() => OrderList.Add(order)));
                }
            }
        }
    }
}
