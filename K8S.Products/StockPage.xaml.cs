/*
 * Shows a live candlestick chart for one product in a docked page and lets the user trade from it.
 * The product constructor takes a shared cached Product for the table name and registers the page
 * in a static list. It then starts a background loop that fetches a batch of bars, draws them all
 * through DrawLine, and then calls UpdateLine on every later pass to append new bars, with all
 * chart work marshalled to the UI thread. Interval tabs reload the series, the buy and sell
 * borders open an order form or send a flash order over HTTP, and closing the page stops the loop,
 * unregisters the page and disposes the chart.
 */
using CStock;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using K8S.Orders;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using AvalonDock.Layout;

using Color = System.Windows.Media.Color;

namespace K8S.Products
{
    /// <summary>
    ///     StockPage.xaml 的交互逻辑
    /// </summary>
    public partial class StockPage : LayoutDocument
    {
        /// <summary>
        /// Registry of open chart pages shared by all instances; AddStock searches it by ProductId
        /// and checks its count against MaxChartCount, the product constructor adds to it and
        /// LayoutDocument_Closing removes from it.
        /// </summary>
        private static List<StockPage> stockPageList = new List<StockPage>();

        /// <summary>
        /// Counts batch-load attempts since the last success; it is reset to 0 when data arrives,
        /// and once it passes 10 the background loop exits.
        /// </summary>
        private int failCount;

        /// <summary>
        /// Interval code passed to KLineDataProvider, and parsed case-insensitively into
        /// CStock.Interval when a tab is clicked; starts at one-minute bars.
        /// </summary>
        private string interval = "M1";

        /// <summary>
        /// Starts true; the worker's cancellation check requires it, together with a pending cancel
        /// request.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Set only by the product constructor; supplies the table name that keys the data, the
        /// price scale, the BaseNum multiplier applied to every price and the Buy/Sell quotes.
        /// </summary>
        private K8S.Model.DataModel.ProductInfo currentProduct;

        /// <summary>
        /// Captured once at construction and used for the volume spinner's limits and validation;
        /// the order handler reads UserInfoProvider.User again instead.
        /// </summary>
        private UserInfo user = UserInfoProvider.User;

        /// <summary>
        ///     当前产品信息
        /// </summary>
        public K8S.Model.DataModel.ProductInfo CurrentProduct
        {
            get { return currentProduct; }
        }

        /// <summary>
        /// Runs worker_DoWork; the loop itself disposes it and sets it to null after honouring a
        /// cancel request.
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// Latest bars for the current interval. Both the worker thread and the Interval setter
        /// replace it, and UpdateLine reads it on the UI thread to find bars newer than the chart's
        /// last one.
        /// </summary>
        private List<K8S.Model.DataModel.StockModel> stockList;

        /// <summary>
        /// Product instance shared through KLineDataProvider.Cache, so every page for the same
        /// table uses one object; UpdateLine asks it for the bar still being formed.
        /// </summary>
        private K8S.Model.DataModel.Product product;

        /// <summary>
        /// Created once so the worker thread can hand DrawLine to Dispatcher.Invoke and run it on
        /// the UI thread.
        /// </summary>
        private DrawLineHandler drawLine;

        /// <summary>
        /// Counterpart delegate for UpdateLine, invoked on the UI thread on each pass of the loop
        /// after the first load.
        /// </summary>
        private Action updateLine;

        /// <summary>
        ///     当前界面时间轴
        /// </summary>
        public string Interval
        {
            get { return interval; }
            set
            {
                // Reloads only on a real change. A non-empty result redraws the whole chart
                // synchronously; a null or empty result leaves the old chart and stockList empty,
                // so the worker loop retries with GetBatchData for the new interval while its
                // attempt limit allows.
                if (value != interval)
                {
                    stockList = K8S.Model.KLineDataProvider.GetProductList(currentProduct.TableName, value);
                    if (stockList != null && stockList.Count > 0)
                    {
                        Dispatcher.Invoke(drawLine, stockList);
                    }
                }

                interval = value;
            }
        }

        /// <summary>
        ///     行情窗口列表
        /// </summary>
        public static List<StockPage> StockPageList
        {
            get { return stockPageList; }
        }

        private bool isValidInput = true;

        /// <summary>
        /// Background shown behind the volume box when TestNumber rejects the entered amount; valid
        /// input uses black.
        /// </summary>
        private SolidColorBrush invalidBrush = new SolidColorBrush(Color.FromRgb(159, 71, 71));

        /// <summary>
        /// Constructor without a product: it builds the chart and starts the loop, but sets no
        /// title, decimal places or cached Product, and does not add the page to StockPageList.
        /// </summary>
        public StockPage()
        {
            InitializeComponent();
            SetValuePara();
            tStock1.DrawPanel = graphic;
            drawLine = new DrawLineHandler(DrawLine);
            updateLine = new Action(UpdateLine);
            InitializeChart();
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        ///     初始化行情窗口
        /// </summary>
        /// <param name="currentProduct">当前产品信息</param>
        public StockPage(K8S.Model.DataModel.ProductInfo currentProduct)
        {
            InitializeComponent();
            SetValuePara();
            tStock1.ContextMenu = null;
            tStock1.DrawPanel = graphic;
            tStock1.DecimalPoint = currentProduct.Scale;
            this.currentProduct = currentProduct;
            Title = currentProduct.ProductName;
            graphic.Width = 10000;
            graphic.BackColor = tStock1.BackColor;
            drawLine = new DrawLineHandler(DrawLine);
            updateLine = new Action(UpdateLine);
            InitializeChart();
            // Pages showing the same table share one Product: an existing cache entry is reused,
            // otherwise a new one is created and cached.
            if (!KLineDataProvider.Cache.ContainsKey(currentProduct.TableName))
            {
                product = new K8S.Model.DataModel.Product(currentProduct.TableName);
                KLineDataProvider.Cache.Add(currentProduct.TableName, product);
            }
            else
            {
                product = KLineDataProvider.Cache[currentProduct.TableName];
            }
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }

            // Registering the page lets AddStock bring it to the front instead of opening a
            // duplicate, and counts it toward the chart limit.
            stockPageList.Add(this);
        }

        /// <summary>
        ///     加载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polling loop run on the worker thread. Each pass checks for cancellation, then
            // either loads the full series or appends updates, and then sleeps; exceptions are
            // swallowed so a failed pass does not end the loop. Dispatcher.Invoke blocks until the
            // UI-thread work is done.
            while (true)
            {
                // Cancellation is checked only at the top of a pass, so after CancelAsync the loop
                // can run one more sleep before it stops. The worker is disposed and set to null
                // here, which later checks see.
                if (loading && worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    worker.Dispose();
                    worker = null;
                    return;
                }
                try
                {
                    // Trace: failCount starts at 0 and rises before each fetch, so attempts happen
                    // while it is 0 to 10, which is 11 in all. After the eleventh empty result it
                    // is 11, and the next pass takes the else branch and breaks.
                    if ((stockList == null || stockList.Count == 0) && failCount <= 10)
                    {
                        failCount++;
                        // The chart host stays hidden while no data is drawn and is shown again on
                        // the first update pass.
                        Dispatcher.Invoke(new Action(() => { host.Visibility = Visibility.Hidden; }));
                        stockList = KLineDataProvider.GetBatchData(currentProduct.TableName, interval);
                        if (stockList != null && stockList .Count>0)
                        {
                            failCount = 0;
                            Dispatcher.Invoke(drawLine, stockList);
                        }
                    }
                    else
                    {
                        if (failCount > 10)
                        {
                            // Attempts are used up with still no data; the loop ends and the page
                            // receives no more updates.
                            break;
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (host.Visibility == Visibility.Hidden)
                            {
                                host.Visibility = Visibility.Visible;
                            }
                        }));
                        // The else branch also runs when stockList already has data, so UpdateLine
                        // runs on every pass after a successful load.
                        Dispatcher.Invoke(updateLine);
                    }
                }
                catch
                {
                }
                // Sleeps after failed passes as well, so repeated exceptions do not turn into a
                // busy loop.
                Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        /// <summary>
        /// Copies the global default chart preferences onto this chart; later colour or style
        /// changes made on the page affect only tStock1 and are not written back.
        /// </summary>
        private void InitializeChart()
        {
            tStock1.ShowCursor = SystemConfig.DefaultChartPreference.ShowCursor;
            tStock1.ShowGridLines = SystemConfig.DefaultChartPreference.ShowGridLines;
            tStock1.ShowPriceLine = SystemConfig.DefaultChartPreference.ShowPriceLine;
            tStock1.PriceLineColor = SystemConfig.DefaultChartPreference.PriceLineColor;
            tStock1.BackColor = SystemConfig.DefaultChartPreference.Background;
            tStock1.GridLineColor = SystemConfig.DefaultChartPreference.GridLineColor;
            tStock1.XisColor = SystemConfig.DefaultChartPreference.XisColor;
            tStock1.CursorColor = SystemConfig.DefaultChartPreference.CursorColor;
            tStock1.PosColor = SystemConfig.DefaultChartPreference.PosColor;
            tStock1.NagColor = SystemConfig.DefaultChartPreference.NagColor;
            tStock1.TickColor = SystemConfig.DefaultChartPreference.TickColor;
            tStock1.IsPosEmpty = SystemConfig.DefaultChartPreference.IsPosLineEmpty;
            tStock1.IsNagEmpty = SystemConfig.DefaultChartPreference.IsNagLineEmpty;
            tStock1.IsAmerica = SystemConfig.DefaultChartPreference.IsAmerica;
        }

        /// <summary>
        /// Configures the volume spinner: it starts at the user's minimum volume, with the user's
        /// scale as its decimal places and step. Its bounds are left unlimited, so the user's
        /// minimum and maximum are enforced by TestNumber instead.
        /// </summary>
        private void SetValuePara()
        {
            int scale = Converter.ToInt(user.Scale, 0);
            volume.Value = Converter.ToDecimal(user.MinVolume);
            volume.DecimalPlaces = scale;
            volume.Maximum = Decimal.MaxValue;
            volume.Minimum = Decimal.MinValue;
            volume.Increment = GetIncrement(scale);
        }

        /// <summary>
        ///     计算分度值
        /// </summary>
        /// <param name="places">小数位数</param>
        /// <returns>分度值</returns>
        public decimal GetIncrement(int places)
        {
            // Returns 10 to the power of minus places for 0 to 10, e.g. places 3 gives 0.001; any
            // other value, including negatives, falls back to 1.
            switch (places)
            {
                case 0:
                    return 1M;
                case 1:
                    return 0.1M;
                case 2:
                    return 0.01M;
                case 3:
                    return 0.001M;
                case 4:
                    return 0.0001M;
                case 5:
                    return 0.00001M;
                case 6:
                    return 0.000001M;
                case 7:
                    return 0.0000001M;
                case 8:
                    return 0.00000001M;
                case 9:
                    return 0.000000001M;
                case 10:
                    return 0.0000000001M;
                default:
                    return 1M;
            }
        }

        /// <summary>
        /// Validates the spinner's committed decimal value against the user's scale and volume
        /// range, and colours the border to match.
        /// </summary>
        private void volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            isValidInput = TestNumber(Converter.ToInt(user.Scale, 0), volume.Value.ToString(),
                                      Converter.ToFloat(user.MaxVolume, 0),
                                      Converter.ToFloat(user.MinVolume, 0));
            borderVol.Background = isValidInput ? Brushes.Black : invalidBrush;
        }

        /// <summary>
        /// Validates the raw typed text on each key release, so partly typed entries such as one
        /// ending in a dot are flagged before the value commits.
        /// </summary>
        private void volume_KeyUp(object sender, KeyEventArgs e)
        {
            isValidInput = TestNumber(Converter.ToInt(user.Scale, 0), volume.ContentText,
                                      Converter.ToFloat(user.MaxVolume, 0),
                                      Converter.ToFloat(user.MinVolume, 0));
            borderVol.Background = isValidInput ? Brushes.Black : invalidBrush;
        }

        /// <summary>
        /// Holds the last number parsed by TestNumber; nothing else reads it.
        /// </summary>
        private float val;

        /// <summary>
        /// Accepts text only if it is non-empty, has no minus sign, satisfies the decimal rules and
        /// parses to a float within the inclusive range min to max. Example: scale 2, min 0.01, max
        /// 100, "0.5" has one decimal digit, which is at most 2, and 0.5 is in range, so it is
        /// accepted; "0.555" is rejected on length.
        /// </summary>
        private bool TestNumber(int scale, string text, float max, float min)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            if (text.Contains("-"))
            {
                return false;
            }
            if (text.Contains("."))
            {
                // The digits after the first dot are checked. "1.2.3" gives "2.3", which can pass
                // the length check but then fails to parse and returns false.
                string follow = text.Substring(text.IndexOf('.') + 1);
                int length = follow.Length;
                if (length < 1)
                {
                    return false;
                }
                // With scale 0 only zero decimals are allowed, so "5.00" passes and "5.5" fails.
                if (scale == 0)
                {
                    foreach (var c in follow.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (length > scale)
                    {
                        return false;
                    }
                }
                try
                {
                    val = Single.Parse(text);
                    return val >= min && val <= max;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            try
            {
                val = Single.Parse(text);
                return val >= min && val <= max;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resets every interval tab's text to white and light weight, then highlights the clicked
        /// one. Each child of borderIntervals is cast to Border, and each tab's Tag is either "FS"
        /// or a CStock.Interval name.
        /// </summary>
        private void interval_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (Border item in borderIntervals.Children)
            {
                TextBlock block = item.Child as TextBlock;
                if (block != null)
                {
                    block.Foreground = Brushes.White;
                    block.FontWeight = FontWeights.Light;
                }
            }
            TextBlock current = sender as TextBlock;
            current.Foreground = Brushes.Orange;
            current.FontWeight = FontWeights.Bold;
            string interval = (sender as TextBlock).Tag.ToString();
            // The "FS" tab only loads the "fs" view into the first graph; the Interval property
            // and the data are left unchanged.
            if (interval == "FS")
            {
                tStock1.GS[0].LoadWfc("fs");
                return;
            }
            // The property setter runs first so the data for the new interval is fetched and drawn
            // before the chart's own interval is switched.
            Interval = interval;
            tStock1.Interval = (CStock.Interval)Enum.Parse(typeof(CStock.Interval), interval, true);
        }

        /// <summary>
        /// Toolbar actions chosen by the TextBlock's Tag; tags that are not listed do nothing.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "order")
            {
                CreateOrderManager.Create(currentProduct);
                return;
            }
            if (tag == "cursor")
            {
                tStock1.ShowCursor = !tStock1.ShowCursor;
                return;
            }
            if (tag == "img")
            {
                tStock1.SaveImage();
                return;
            }
            if (tag == "draw")
            {
                tStock1.ShowDrawBoard = !tStock1.ShowDrawBoard;
                return;
            }
            if (tag == "refresh")
            {
                // Only clears the provider's stored data for this table and interval; nothing is
                // redrawn here.
                KLineDataProvider.Clear(currentProduct.TableName, interval);
            }
        }

        /// <summary>
        /// Buy/sell border click. It does nothing without trade permission for both user and
        /// product, opens the normal order form when flash trading is off or ClickCount is 0, warns
        /// on an invalid volume, and sends a flash order only when this event's click count equals
        /// the configured ClickCount.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UserInfo user = UserInfoProvider.User;
            Border border = sender as Border;
            border.Focus();
            string operation = border.Tag.ToString();
            // The flags are strings and must be exactly "true"; any other value, including "True",
            // is treated as false.
            if (user.AllowTrade != "true" || currentProduct.IsBuy != "true")
            {
                return;
            }
            if (user.AllowFlashTrade != "true" || SystemConfig.ClickCount == 0)
            {
                CreateOrderManager.Create(currentProduct);
                return;
            }
            if (!isValidInput)
            {
                PopupManager.ShowDialog("请输入有效的交易手数！", PopupStyle.Warning, "失败");
                return;
            }
            // With ClickCount 2, the first click of a double-click reports 1 and is ignored; only
            // the second click sends the order.
            if (e.ClickCount == SystemConfig.ClickCount)
            {
                // A Tag of "buy" gives direction 1 and the Buy quote; any other tag gives 2 and
                // the Sell quote. The quote time is sent in yyyy-MM-dd HH:mm:ss form.
                int direction = (operation == "buy") ? 1 : 2;
                string price = (direction == 1) ? currentProduct.Buy : currentProduct.Sell;
                string time = currentProduct.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss");
                Decimal volume = this.volume.Value;
                HttpHelper.DownloadStringAsync("Order", "Query5712",
                                               new
                                               {
                                                   ID = UserInfoProvider.User.ID,
                                                   ProductsId = currentProduct.ProductId,
                                                   isBuyerClick = direction,
                                                   count = volume,
                                                   forecastPrice = price,
                                                   relStopLossPrice = 0,
                                                   relStopProfitPrice = 0,
                                                   stopProfit = 2,
                                                   stopLoss = 2,
                                                   queryTime = time,
                                                   platform = SystemConfig.PlatformName
                                               },
                                               (s, ev) =>
                                               {
                                                   // Callback outcomes: a transport error or a response
                                                   // that cannot be parsed shows a failure warning, an
                                                   // empty body is ignored, Success "true" shows a
                                                   // confirmation, and any other result shows the
                                                   // server's message.
                                                   if (HttpHelper.ExceptionOccur(ev))
                                                   {
                                                       PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                                                       return;
                                                   }
                                                   string result = Encoding.UTF8.GetString(ev.Result);
                                                   if (String.IsNullOrEmpty(result))
                                                   {
                                                       return;
                                                   }
                                                   JsonResult json = JsonHelper.DeserializeResult(result, InterfaceType.API);
                                                   if (json != null)
                                                   {
                                                       if (json.Success == "true")
                                                       {
                                                           PopupManager.ShowDialog("订单创建成功！", PopupStyle.Success, "成功");
                                                           return;
                                                       }
                                                       PopupManager.ShowDialog(json.Message, PopupStyle.Warning, "警告");
                                                       return;
                                                   }
                                                   PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                                               });
            }
        }

        /// <summary>
        /// Restores the default cursor that Border_MouseEnter may have overridden.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sets the cursor and tooltip to match the flash-trade mode: a plain order tooltip when
        /// flash trading is off, otherwise the single or double click cursor and a buy or sell
        /// hint. A ClickCount other than 0, 1 or 2 changes neither.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                if (SystemConfig.ClickCount == 0 || UserInfoProvider.User.AllowFlashTrade != "true")
                {
                    Mouse.OverrideCursor = null;
                    border.ToolTip = "创建订单";
                    return;
                }
                string operation = border.Tag.ToString();
                if (SystemConfig.ClickCount == 1)
                {
                    Mouse.OverrideCursor = SystemConfig.Cursor1;
                    if (operation == "sell")
                    {
                        border.ToolTip = "单击闪电交易卖出";
                        return;
                    }
                    border.ToolTip = "单击闪电交易买入";
                    return;
                }
                if (SystemConfig.ClickCount == 2)
                {
                    Mouse.OverrideCursor = SystemConfig.Cursor2;
                    if (operation == "sell")
                    {
                        border.ToolTip = "双击闪电交易卖出";
                        return;
                    }
                    border.ToolTip = "双击闪电交易买入";
                }
            }
        }

        /// <summary>
        /// The chart is a WinForms control, so a right click opens the host's WPF context menu at
        /// the mouse point.
        /// </summary>
        private void tStock1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ContextMenu cm = host.ContextMenu;
                if (cm != null)
                {
                    cm.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    cm.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// A double click on the chart toggles the crosshair cursor, as the "cursor" toolbar and
        /// menu tags do.
        /// </summary>
        private void tStock1_DoubleClick(object sender, EventArgs e)
        {
            tStock1.ShowCursor = !tStock1.ShowCursor;
        }

        /// <summary>
        /// Collects the Tags of all checked siblings of the clicked indicator item and applies
        /// them. If the first five items are all unchecked, "ma1" is added first as a default; e.g.
        /// only a sixth item tagged "x" checked gives ["ma1", "x"].
        /// </summary>
        private void tech_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu == null)
            {
                return;
            }
            MenuItem parent = menu.Parent as MenuItem;
            if (parent != null)
            {
                List<string> list = new List<string>();
                if (!(parent.Items[0] as MenuItem).IsChecked &&
                    !(parent.Items[1] as MenuItem).IsChecked &&
                    !(parent.Items[2] as MenuItem).IsChecked &&
                    !(parent.Items[3] as MenuItem).IsChecked &&
                    !(parent.Items[4] as MenuItem).IsChecked)
                {
                    list.Add("ma1");
                }
                foreach (var item in parent.Items)
                {
                    MenuItem checkedItem = item as MenuItem;
                    if (checkedItem != null && checkedItem.IsChecked)
                    {
                        list.Add(checkedItem.Tag.ToString());
                    }
                }
                tStock1.SetTechs(list);
            }
        }

        /// <summary>
        /// Context-menu actions by Tag; "america" and "candle" switch between the two bar styles,
        /// and other tags do nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null && menu.Tag != null)
            {
                string tag = menu.Tag.ToString();
                if (tag == "order")
                {
                    CreateOrderManager.Create(currentProduct);
                    return;
                }
                if (tag == "cursor")
                {
                    tStock1.ShowCursor = !tStock1.ShowCursor;
                    return;
                }
                if (tag == "grid")
                {
                    tStock1.ShowGridLines = !tStock1.ShowGridLines;
                    return;
                }
                if (tag == "america")
                {
                    tStock1.IsAmerica = true;
                    return;
                }
                if (tag == "candle")
                {
                    tStock1.IsAmerica = false;
                    return;
                }
            }
        }

        /// <summary>
        ///     添加新的行情窗口
        /// </summary>
        /// <param name="product">产品信息</param>
        public static void AddStock(K8S.Model.DataModel.ProductInfo product)
        {
            // No page is opened while there is no stock panel to host it.
            if (UIElements.StockPanel == null)
            {
                return;
            }
            // A page already showing the same ProductId is selected instead of being opened again.
            foreach (StockPage item in stockPageList)
            {
                if (item != null && item.CurrentProduct.ProductId == product.ProductId)
                {
                    item.IsSelected = true;
                    return;
                }
            }
            // The limit counts registered pages, which are added by the product constructor and
            // removed by LayoutDocument_Closing.
            if (StockPageList.Count >= SystemConfig.MaxChartCount)
            {
                PopupManager.ShowDialog("当前图表数已达到最大数目：" + SystemConfig.MaxChartCount
                    , PopupStyle.Information, "提示！");
                return;
            }
            StockPage page = new StockPage(product);
            UIElements.StockPanel.Children.Add(page);
            page.IsActive = true;
        }

        /// <summary>
        ///     重新加载历史数据(一次性)
        /// </summary>
        /// <param name="dataList">列表</param>
        private void DrawLine(List<K8S.Model.DataModel.StockModel> dataList)
        {
            // Replaces the whole series. Every price is multiplied by BaseNum, and every date is
            // stored as a number built from its yyyyMMddHHmmss digits.
            try
            {
                if (tStock1 == null || tStock1.IsDisposed || dataList == null)
                {
                    return;
                }

                if (dataList.Count < 1)
                {
                    return;
                }
                double[] date, open, high, low, close;
                // The arrays are one slot longer than the data, and the extra slot repeats the
                // last bar; e.g. 3 bars give length 4, where slots 0 to 2 are the bars and slot 3
                // copies bar 2.
                int length=dataList.Count+1;
                date = new double[length];
                open = new double[length];
                close = new double[length];
                high = new double[length];
                low = new double[length];
                for (int i = 0; i <= dataList.Count - 1; i++)
                {
                    date[i] = Convert.ToDouble(dataList[i].Date.ToString("yyyyMMddHHmmss"));
                    open[i] = dataList[i].Open*currentProduct.BaseNum;
                    high[i] = dataList[i].High*currentProduct.BaseNum;
                    low[i] = dataList[i].Low*currentProduct.BaseNum;
                    close[i] = dataList[i].Close*currentProduct.BaseNum;
                }

                date[length - 1] = Convert.ToDouble(dataList[dataList.Count - 1].Date.ToString("yyyyMMddHHmmss"));
                open[length - 1] = (dataList[dataList.Count - 1].Open) * currentProduct.BaseNum;
                high[length - 1] = (dataList[dataList.Count - 1].High) * currentProduct.BaseNum;
                low[length - 1] = (dataList[dataList.Count - 1].Low) * currentProduct.BaseNum;
                close[length - 1] = (dataList[dataList.Count - 1].Close) * currentProduct.BaseNum;

                // The old data is cleared first; of the five AddAll calls only the final "close"
                // call passes true.
                tStock1.K_cleardataAll();
                tStock1.AddAll("date", date, length, false);
                tStock1.AddAll("open", open, length, false);
                tStock1.AddAll("high", high, length, false);
                tStock1.AddAll("low", low, length, false);
                tStock1.AddAll("close", close, length, true);
                tStock1.SetLeftBar();

            }
            catch
            {
            }
        }

        /// <summary>
        ///     更新线
        /// </summary>
        private void UpdateLine()
        {
            try
            {
                // Reads the date at index datalen - 2. Right after DrawLine this is the last real
                // bar, because the final slot holds the duplicate, and stockList bars later than
                // it count as new.
                int datalen = tStock1.getdatalen();
                DateTime dt =
                    DateTime.ParseExact(string.Concat(tStock1.GS[0].GetBian("date").value[datalen - 2]),
                                        "yyyyMMddHHmmss", null);
                List<K8S.Model.DataModel.StockModel> list = stockList.Where(p => p.Date > dt).ToList();
                int curr = tStock1.GS[0].LeftBar;
                if (list != null && list.Count > 0)
                {
                    // The first new bar is added with the third argument false and later ones with
                    // true, each group ending with "close".
                    tStock1.AddOne("date", Convert.ToDouble(list[0].Date.ToString("yyyyMMddHHmmss")), false, false);
                    tStock1.AddOne("open", list[0].Open*currentProduct.BaseNum, false, false);
                    tStock1.AddOne("high", list[0].High*currentProduct.BaseNum, false, false);
                    tStock1.AddOne("low", list[0].Low*currentProduct.BaseNum, false, false);
                    tStock1.AddOne("close", list[0].Close*currentProduct.BaseNum, false, false);
                    for (int i = 1; i < list.Count; i++)
                    {
                        tStock1.AddOne("date", Convert.ToDouble(list[i].Date.ToString("yyyyMMddHHmmss")), true, false);
                        tStock1.AddOne("open", list[i].Open*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("high", list[i].High*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("low", list[i].Low*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("close", list[i].Close*currentProduct.BaseNum, true, false);
                    }
                    // After any new bars, the bar still forming in the shared Product is appended;
                    // only its "close" call passes true as the last argument.
                    StockModel current = product.GetStockModelByInterval(interval);
                    if (current != null)
                    {
                        tStock1.AddOne("date", Convert.ToDouble(current.Date.ToString("yyyyMMddHHmmss")), true, false);
                        tStock1.AddOne("open", current.Open*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("high", current.High*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("low", current.Low*currentProduct.BaseNum, true, false);
                        tStock1.AddOne("close", current.Close*currentProduct.BaseNum, true, true);
                    }
                }
                else
                {
                    // With no new bars, the forming bar is added only when the user's IsValidTime
                    // is "true" and all four prices are positive.
                    StockModel current = product.GetStockModelByInterval(interval);
                    if (UserInfoProvider.User.IsValidTime == "true" && current != null && current.Open > 0 &&
                        current.High > 0
                        && current.Low > 0 && current.Close > 0)
                    {
                        tStock1.AddOne("date", Convert.ToDouble(current.Date.ToString("yyyyMMddHHmmss")), false, false);
                        tStock1.AddOne("open", current.Open * currentProduct.BaseNum, false, false);
                        tStock1.AddOne("high", current.High * currentProduct.BaseNum, false, false);
                        tStock1.AddOne("low", current.Low * currentProduct.BaseNum, false, false);
                        tStock1.AddOne("close", current.Close * currentProduct.BaseNum, false, true);
                    }
                    // The Buy/Sell labels and their backgrounds are refreshed only in this branch,
                    // when no new bars were found.
                    buy.Text = currentProduct.Buy;
                    sell.Text = currentProduct.Sell;
                    borderSell.Background = currentProduct.ColorBg;
                    borderBuy.Background = currentProduct.ColorBg;
                }
                // If the view is scrolled (LeftBar above 0), every graph's LeftBar moves forward
                // by the number of new bars; e.g. 50 with 2 new bars becomes 52. The forming bar
                // is not counted.
                if (curr > 0)
                {
                    for (int i = 0; i < tStock1.GS.Length; i++)
                    {
                        if (tStock1.GS[i] != null)
                        {
                            tStock1.GS[i].LeftBar = curr + list.Count;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each swatch handler passes the chart element to recolour and the clicked swatch to
        /// SetColor.
        /// </summary>
        private void csBg_ColorGridClick(object sender, MouseButtonEventArgs e)
        {
            SetColor("background", sender as TextBlock);
        }

        private void csGrid_ColorGridClick(object sender, MouseButtonEventArgs e)
        {
            SetColor("grid", sender as TextBlock);
        }

        private void csNag_ColorGridClick(object sender, MouseButtonEventArgs e)
        {
            SetColor("nag", sender as TextBlock);
        }

        private void csPos_ColorGridClick(object sender, MouseButtonEventArgs e)
        {
            SetColor("pos", sender as TextBlock);
        }

        private void csPrice_ColorGridClick(object sender, MouseButtonEventArgs e)
        {
            SetColor("price", sender as TextBlock);
        }

        /// <summary>
        /// A swatch tagged "SelfDef" opens a colour dialog, and cancelling it leaves everything
        /// unchanged; any other swatch uses its own background colour. The chart is invalidated
        /// afterwards so it repaints, even for an unlisted property name.
        /// </summary>
        private void SetColor(string propertyName, TextBlock block)
        {
            System.Drawing.Color color = System.Drawing.Color.Black;
            string type = "" + block.Tag;
            if (type == "SelfDef")
            {
                System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                color = dialog.Color;
            }
            else
            {
                SolidColorBrush sb = block.Background as SolidColorBrush;
                // The alpha channel is dropped, so the chart colour is always opaque.
                color = System.Drawing.Color.FromArgb(sb.Color.R, sb.Color.G, sb.Color.B);
            }
            if (propertyName == "background")
            {
                // The background is set on both the graphic panel and the chart so the two match.
                graphic.BackColor = tStock1.BackColor = color;
            }
            else if (propertyName == "grid")
            {
                tStock1.GridLineColor = color;
            }
            else if (propertyName == "nag")
            {
                tStock1.NagColor = color;
            }
            else if (propertyName == "pos")
            {
                tStock1.PosColor = color;
            }
            else if (propertyName == "price")
            {
                tStock1.PriceLineColor = color;
            }
            tStock1.Invalidate();
        }

        /// <summary>
        /// Requests cancellation, which the worker loop honours at its next pass, then unregisters
        /// the page, clears the stock panel when no pages remain, and disposes the chart.
        /// Exceptions during closing are swallowed.
        /// </summary>
        private void LayoutDocument_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (worker != null)
                {
                    worker.CancelAsync();

                }
                StockPageList.Remove(this);
                if (StockPageList.Count == 0)
                {
                    UIElements.StockPanel.Children.Clear();
                }

                // Setting tStock1 to null makes any later DrawLine call return early, and
                // UpdateLine's exception handler absorbs its calls.
                if (!tStock1.IsDisposed)
                {
                    tStock1.Dispose();
                    tStock1 = null;
                }
            }
            catch
            {
            }
        }
    }
}
