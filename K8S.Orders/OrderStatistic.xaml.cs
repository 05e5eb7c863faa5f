/*
 * Shows a per-product summary of open orders in a dockable document, with a fixed first row for
 * the account totals. The private constructor, reached only through GetSingle, seeds that first
 * row and starts a BackgroundWorker. The worker's loop calls GetData, sleeps for
 * SystemConfig.SleepInterval and repeats until LayoutDocument_Closing cancels it. GetData reads
 * MarketOrderInfoProvider.OrderList on the worker thread and makes every change to dataList, the
 * grid's source, through the UI dispatcher. Row backgrounds follow the current skin through
 * ChangeBrush and the hover handlers, and clicking a row's action text posts that product's orders
 * flagged IsSell to the server to close them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AvalonDock.Layout;
using K8S.Model;
using System.ComponentModel;
using K8S.Common;
using System.Linq;
using K8S.Model.DataModel;
using System.Collections.ObjectModel;
using System.Text;
using K8S.Controls;
using System.Threading;
using System.Windows.Input;

namespace K8S.Orders
{
    /// <summary>
    /// 持仓合计
    /// </summary>
    public partial class OrderStatistic : LayoutDocument
    {
        #region ========加载用户控件所使用的属性定义========

        /// <summary>
        /// The one live instance: GetSingle creates it when it is null and LayoutDocument_Closing
        /// clears it, so the next GetSingle call builds a new document with a new worker.
        /// </summary>
        static OrderStatistic page;

        /// <summary>
        /// Runs the polling loop; the loop itself disposes it and sets it to null once it sees
        /// cancellation, which is why every use checks it for null first.
        /// </summary>
        BackgroundWorker worker = null;
        /*是否存在*/
        bool exist = false;

        /*订单总数*/
        int orderCount = 0;

        /*订单总盈亏*/
        float totalProfitAndLoss = 0.00f;

        /*订单总纯盈亏*/
        float totalNetProfit = 0.00f;

        /*全部合计*/
        float sTotal = 0.00f;

        /*全部净合计*/
        float sTotalNet = 0.00f;

        /*全部订单数合计*/
        int sTotalCount = 0;

        /*单个纯盈亏*/
        float net = 0.00f;

        /*单个盈亏*/
        float proloss = 0.00f;

        /// <summary>
        /// 列表数据集合
        /// </summary>
        ObservableCollection<StatisticObject> dataList = new ObservableCollection<StatisticObject>();

        /// <summary>
        /// Distinct product names taken from the current order list; GetData replaces it on each
        /// pass and uses it both to drop stale rows and to drive the per-product totals.
        /// </summary>
        List<string> nameList = new List<string>();

        /// <summary>
        /// Row backgrounds per skin: the MouseOut brushes are the resting colour and the MouseEnter
        /// brushes the hover colour, picked by whether SystemConfig.Skin is "Black".
        /// </summary>
        private SolidColorBrush DataGridRowMouseOutBg_BlackSkin = new SolidColorBrush(Color.FromArgb(0xFF, 0x3b, 0x3b, 0x3b));
        private SolidColorBrush DataGridRowMouseEnterBg_BlackSkin = new SolidColorBrush(Color.FromArgb(0xFF, 0x5A, 0x5A, 0x5A));
        private SolidColorBrush DataGridRowMouseOutBg_BlueSkin = new SolidColorBrush(Color.FromArgb(0xFF, 0x1d, 0x2f, 0x61));
        private SolidColorBrush DataGridRowMouseEnterBg_BlueSkin = new SolidColorBrush(Color.FromArgb(0xFF, 0x2c, 0x48, 0x95));
        #endregion

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static OrderStatistic GetSingle()
        {
            // No lock guards this null check; while the document is open, a second call returns
            // the same instance instead of opening another one.
            if (page == null)
            {
                page = new OrderStatistic();
            }
            return page;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private OrderStatistic()
        {
            InitializeComponent();
            // Checks the menu item for this view; LayoutDocument_Closing unchecks it again.
            UIElements.ItemOrderStatistics.IsChecked = true;
            this.Title = "持仓总计";
            dgStatistic.ItemsSource = dataList;
            // The summary row is added first so it sits at index 0, which GetData relies on when
            // it writes the account figures to dataList[0].
            StatisticObject entity = new StatisticObject();
            entity.Name = "总计";
            entity.OrderCount = 0;
            entity.Total = "0";
            entity.TotalNet = "0";
            entity.ColorTotal = "#FF450C";
            entity.ColorNet = "#FF450C";
            entity.DataGridRowBackground = SystemConfig.Skin == "Black" ? this.DataGridRowMouseOutBg_BlackSkin : this.DataGridRowMouseOutBg_BlueSkin;
            entity.Action = "";
            dataList.Add(entity);
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            // Cancellation support is needed because LayoutDocument_Closing stops the loop with
            // CancelAsync.
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 后台线程
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // The flag is checked only at the top of each pass, so after CancelAsync the
                // current GetData and sleep finish before the loop returns.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    worker.Dispose();
                    worker = null;
                    return;
                }
                // An exception in one pass is swallowed, so polling goes on at the next interval.
                try
                {
                    GetData();
                }
                catch (System.Exception)
                {
                }
                Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        private void GetData()
        {
            nameList.Clear();
            // Snapshot of the distinct product names; for example, orders for A, A and B give [A,
            // B].
            nameList = MarketOrderInfoProvider.OrderList.Select(p => p.ProductName).Distinct().ToList();
            // Removes rows whose product has no orders left, but never the summary row; ToList
            // copies the matches first so that dataList isn't changed while it is being
            // enumerated.
            foreach (var row in dataList.Where(p => !nameList.Contains(p.Name) && p.Name != "总计").ToList())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    dataList.Remove(row);
                }));
            }

            // The account-wide sums restart at zero on each pass and add up over every product
            // below.
            sTotal = 0.00f;
            sTotalNet = 0.00f;
            sTotalCount = 0;
            foreach (var name in nameList)
            {
                // A product with exactly the summary row's name is skipped, so it cannot collide
                // with that row.
                if (name == "总计")
                {
                    continue;
                }
                // These per-product fields are shared scratch state; the dispatcher lambdas below
                // read them before the next product overwrites them.
                totalProfitAndLoss = 0.00f;
                totalNetProfit = 0.00f;
                // This is a deferred query, so Count and the foreach below each enumerate
                // OrderList again.
                var orders = MarketOrderInfoProvider.OrderList.Where(p => p.ProductName == name);
                orderCount = orders.Count();
                sTotalCount += orderCount;
                foreach (var order in orders)
                {
                    // Each order's values are converted with 0 as the fallback argument and added
                    // to both this product's totals and the account-wide sums; for example, orders
                    // of 12.5 and -4 give totalProfitAndLoss 8.5, shown as "8.50".
                    proloss = Converter.ToFloat(order.ProfitAndLoss, 0.00f);
                    net = Converter.ToFloat(order.NetProfit, 0.00f);
                    totalProfitAndLoss += proloss;
                    totalNetProfit += net;
                    sTotal += proloss;
                    sTotalNet += net;
                }

                // Looks for an existing row with this product name so it is updated in place; a
                // new row is added only when none matches.
                exist = false;
                foreach (var sobject in dataList)
                {
                    if (sobject.Name == name)
                    {
                        exist = true;
                        // Invoke blocks until the UI thread has run the lambda, so the shared
                        // totals it reads still hold this product's values.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            sobject.OrderCount = orderCount;
                            sobject.TotalNet = totalNetProfit.ToString("f2");
                            sobject.Total = totalProfitAndLoss.ToString("f2");
                            // Totals of zero or more use the first colour and negative ones
                            // MediumSpringGreen; for example, -3.2 shows in MediumSpringGreen.
                            sobject.ColorTotal = totalProfitAndLoss >= 0 ? "#FF450C" : "MediumSpringGreen";
                            sobject.ColorNet = totalNetProfit >= 0 ? "#FF450C" : "MediumSpringGreen";
                            sobject.Action = "执行";
                        }));
                        break;
                    }
                }
                if (!exist)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        StatisticObject sobject = new StatisticObject();
                        sobject.Name = name;
                        sobject.OrderCount = orderCount;
                        sobject.Total = totalProfitAndLoss.ToString("f2");
                        sobject.TotalNet = totalNetProfit.ToString("f2");
                        sobject.ColorTotal = totalProfitAndLoss >= 0 ? "#FF450C" : "MediumSpringGreen";
                        sobject.ColorNet = totalNetProfit >= 0 ? "#FF450C" : "MediumSpringGreen";
                        sobject.DataGridRowBackground = SystemConfig.Skin == "Black" ? this.DataGridRowMouseOutBg_BlackSkin : this.DataGridRowMouseOutBg_BlueSkin;
                        sobject.Action = "执行";
                        dataList.Add(sobject);
                    }));
                }
            }
            // The summary row shows the user's own profit figures from UserInfoProvider, while
            // sTotal and sTotalNet only choose its colours; its order count is the sum over all
            // products.
            this.Dispatcher.Invoke(new Action(() =>
            {
                dataList[0].Total = UserInfoProvider.User.ProfitAndLoss;
                dataList[0].TotalNet = UserInfoProvider.User.ProfitAndLossNet;
                dataList[0].OrderCount = sTotalCount;
                dataList[0].ColorNet = sTotalNet >= 0 ? "#FF450C" : "MediumSpringGreen";
                dataList[0].ColorTotal = sTotal >= 0 ? "#FF450C" : "MediumSpringGreen";
                // Column 4's visibility follows the user's BulkWareVisibility on every pass.
                dgStatistic.Columns[4].Visibility = UserInfoProvider.User.BulkWareVisibility;
            }));
        }
        #region ========换肤========

        /// <summary>
        /// 修改用户更改皮肤后的统计列表背景颜色
        /// </summary>
        public static void ChangeBackground()
        {
            // Does nothing when no statistics document is open.
            if (page != null)
            {
                page.ChangeBrush();
            }
        }

        /// <summary>
        /// 更改统计列表所有行的背景
        /// </summary>
        internal void ChangeBrush()
        {
            // Runs on the UI dispatcher because the rows are bound to the grid; a skin other than
            // "Blue" or "Black" leaves the backgrounds unchanged.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (SystemConfig.Skin == "Blue")
                {
                    foreach (var item in dataList)
                    {
                        item.DataGridRowBackground = this.DataGridRowMouseOutBg_BlueSkin;
                    }
                }
                else if (SystemConfig.Skin == "Black")
                {
                    foreach (var item in dataList)
                    {
                        item.DataGridRowBackground = this.DataGridRowMouseOutBg_BlackSkin;
                    }
                }
            }));
        }
        #endregion

        #region ========鼠标经过变背景========
        /// <summary>
        /// 鼠标经过统计列表行时改变背景色
        /// </summary>
        private void DataGridRow_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow row = sender as DataGridRow;
                if (row != null)
                {
                    StatisticObject order = row.Item as StatisticObject;
                    if (order != null)
                    {
                        // Sets the hover brush on the bound StatisticObject; senders that are not
                        // a DataGridRow, or rows whose item is not a StatisticObject, are ignored.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ? this.DataGridRowMouseEnterBg_BlackSkin : this.DataGridRowMouseEnterBg_BlueSkin;
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 鼠标离开统计列表行时改变背景色
        /// </summary>
        private void DataGridRow_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow row = sender as DataGridRow;
                if (row != null)
                {
                    StatisticObject order = row.Item as StatisticObject;
                    if (order != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Restores the same resting brush for the current skin that
                            // ChangeBrush applies.
                            order.DataGridRowBackground = SystemConfig.Skin == "Black" ? this.DataGridRowMouseOutBg_BlackSkin : this.DataGridRowMouseOutBg_BlueSkin;
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void LayoutDocument_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unchecks the menu item, asks the loop to stop and clears the instance, so GetSingle
            // builds a new document next time.
            UIElements.ItemOrderStatistics.IsChecked = false;
            if (worker != null)
            {
                worker.CancelAsync();
            }
            page = null;
        }

        /// <summary>
        /// 平仓
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb == null) return;
            // The Tag is read as the row's product name; the summary row has no action.
            string name = tb.Tag.ToString();
            if (name == "总计") return;
            // Goes on only when both AllowTrade and AllowBulkWare are the string "true", and then
            // only after the user confirms with true.
            if (UserInfoProvider.User.AllowTrade != "true" || UserInfoProvider.User.AllowBulkWare != "true") return;
            bool? result = ConfirmDialog.Show("确定要执行吗？", "提示");
            if (result == null || result == false) return;
            //平仓
            var orders = MarketOrderInfoProvider.OrderList.Where(p => p.IsSell == "true" && p.ProductName == name);
            // Builds semicolon-terminated entries of OrderID|NowPrice|LastReceiveTime; for
            // example, two orders give "a|p|t;b|q|u;", and with no matching orders the parameter
            // is an empty string.
            StringBuilder builder = new StringBuilder();
            foreach (var item in orders)
            {
                builder.AppendFormat("{0}|{1}|{2};", item.OrderID, item.NowPrice, item.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            string parameter = builder.ToString();
            // The request is asynchronous; the callback shows a warning for a transport error, an
            // empty body, an unparsed result or a server failure message, and on success shows the
            // Count from Content.
            HttpHelper.DownloadStringAsync("Order", "Query5708", new { orders = parameter, platformName = SystemConfig.PlatformName }, (s, ev) =>
                {
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                        return;
                    }
                    try
                    {
                        string resultJson = Encoding.UTF8.GetString(ev.Result);
                        if (string.IsNullOrEmpty(resultJson))
                        {
                            PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                            return;
                        }
                        JsonResult jresult = JsonHelper.DeserializeResult(resultJson);
                        if (jresult != null)
                        {
                            if (jresult.Success == "true")
                            {
                                PopupManager.ShowDialog("成功平仓" + jresult.Content["Count"] + "笔", PopupStyle.Success, "成功");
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
                    }
                    catch
                    {
                        PopupManager.ShowDialog("平仓过程中出现未知错误！", PopupStyle.Warning, "警告");
                    }
                });
        }
    }
}
