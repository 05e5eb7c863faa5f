/*
 * Shows a loading screen that builds the application's main window and fills settings after login.
 * The constructor starts a BackgroundWorker, whose LoadResources runs each setup step on the UI
 * thread through Dispatcher.Invoke with a 200 ms pause between steps. It also starts a
 * DispatcherTimer that widens a progress bar. The two meet through loadComplete: the timer closes
 * this window and shows the new MainWindow only once the bar is full and the worker has set that
 * flag. The steps fill static settings in SystemConfig and related providers from local SQLite
 * tables.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using K8S.Common;
using K8S.Model;
using K8S.Products;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading;

namespace K8S.Client
{
    /// <summary>
    /// SetupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetupWindow : Window
    {
        /// <summary>
        /// Created by CreateMainWindow during loading and shown by the timer when done; it stays
        /// null if its construction threw.
        /// </summary>
        private MainWindow main;
        private BackgroundWorker worker;

        public SetupWindow()
        {
            InitializeComponent();
            worker = new BackgroundWorker();
            // No progress is reported, so the bar is driven only by the timer, not by how far
            // loading has got.
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
            // Each tick adds 5 to the bar's width, so a window 400 wide needs at least 80 ticks
            // whatever the loading speed; the 1 ms interval only asks for ticks as often as the
            // dispatcher can run them.
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a background thread; after loading, the worker disposes itself and clears
            // the field so that Window_Closing skips it.
            LoadResources();
            try
            {
                worker.Dispose();
                worker = null;
            }
            catch { }
        }

        private bool loadComplete = false;
        private DispatcherTimer timer = new DispatcherTimer();
        void timer_Tick(object sender, EventArgs e)
        {
            // Both conditions are required: a full bar keeps ticking until loading ends, and
            // finished loading waits for the bar to fill.
            if (this.borderProgress.Width >= this.Width && loadComplete)
            {
                timer.Stop();
                // Setting DialogResult on a modal window closes it and returns false from the
                // caller's ShowDialog.
                this.DialogResult = false;
                this.Close();
                // Shows the window created during loading, which was registered as
                // Application.Current.MainWindow.
                main.Show();
                System.Threading.Thread.Sleep(200);
            }
            else
                this.Dispatcher.Invoke(new Action(() => { this.borderProgress.Width += 5; }));
        }

        /// <summary>
        /// Order matters: the main window exists before LoadModules calls its LoadPages,
        /// preferences are read before EnableVoice is checked at the end, and LoadChartPreference
        /// reads the logged-in user's account. Each Invoke blocks the worker until the UI thread
        /// finishes that step.
        /// </summary>
        private void LoadResources()
        {
            //加载光标图像
            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载光标资源..."; LoadCursors(); }));
            // The pauses run on the worker thread, so the UI can redraw the status text between
            // steps.
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载应用程序主窗口..."; CreateMainWindow(); }));
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载系统参数..."; LoadSystemPreferences(); }));
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载K线模板..."; LoadChartPreference(); }));
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载订单数据..."; MarketOrderInfoProvider.Start(); }));
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载系统模块..."; LoadModules(); }));
            System.Threading.Thread.Sleep(200);

            this.Dispatcher.Invoke(new Action(() => { this.txtStatus.Text = "加载皮肤..."; LoadSkin(); }));
            System.Threading.Thread.Sleep(200);

            // With no products the chart-data step is skipped, but the pause after it still runs.
            if (ProductInfoProvider.ProductList.Count > 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtStatus.Text = "加载K线数据...";
                    StockPage.AddStock(ProductInfoProvider.ProductList[0]);
                }));
            }

            System.Threading.Thread.Sleep(200);
            if (SystemConfig.EnableVoice)
            {
                SoundHelper.PlaySound(SoundType.Connect);
            }
            // The timer reads this flag on the UI thread to decide when to finish.
            loadComplete = true;
            worker.CancelAsync();
        }

        //加载鼠标指针
        private void LoadCursors()
        {
            // Cursor files are looked up under curs in the current working directory, which need
            // not be the executable's folder.
            string path = System.Environment.CurrentDirectory + @"/curs/";
            try
            {
                SystemConfig.Cursor0 = new Cursor(path + @"click0.cur");
            }
            catch
            {
                // A failed load keeps any cursor already set and falls back to the arrow only when
                // none is set.
                if (SystemConfig.Cursor0 == null) SystemConfig.Cursor0 = Cursors.Arrow;
            }
            try
            {
                SystemConfig.Cursor1 = new Cursor(path + @"click1.cur");
            }
            catch
            {
                if (SystemConfig.Cursor1 == null) SystemConfig.Cursor1 = Cursors.Arrow;
            }
            try
            {
                SystemConfig.Cursor2 = new Cursor(path + @"click2.cur");
            }
            catch
            {
                if (SystemConfig.Cursor2 == null) SystemConfig.Cursor2 = Cursors.Arrow;
            }
        }

        //加载系统参数
        private void LoadSystemPreferences()
        {
            try
            {
                string sql = "select * from sysprefs limit 1;";
                DataTable tb = SQLiteHelper.GetTable(sql, null);
                // Only the first row of sysprefs is read; with no row, or on any error, every
                // setting keeps its earlier value.
                if (tb != null && tb.Rows.Count > 0)
                {
                    DataRow row = tb.Rows[0];
                    // Values that do not convert fall back to -1 for the lock timeout, 2 for the
                    // click count and 0 for the layout.
                    SystemLock.TimeOut = Converter.ToInt(row["SleepInterval"], -1);
                    SystemConfig.ClickCount = Converter.ToInt(row["ClickCount"], 2);
                    // Voice is on only when the column reads exactly "1"; "true" or "2" turn it
                    // off.
                    SystemConfig.EnableVoice = row["EnableVoice"] + "" == "1" ? true : false;
                    SystemConfig.Layout = Converter.ToInt(row["Layout"],0);
                    SystemConfig.Skin = row["Skin"] + "";
                }
            }
            catch { }
        }

        //加载K线样式
        private void LoadChartPreference()
        {
            try
            {
                // Chart settings are kept per account; an account without a row keeps the current
                // defaults.
                string sql = "select * from defaultchartconfig where Account=@Account limit 1";
                DataTable tb = SQLiteHelper.GetTable(sql, new SQLiteParameter[] { new SQLiteParameter("@Account", UserInfoProvider.User.Account) });
                if (tb != null && tb.Rows.Count > 0)
                {
                    SystemConfig.DefaultChartPreference.ShowGridLines = Converter.ToBoolean(tb.Rows[0]["ShowGridLines"] + "", false);
                    SystemConfig.DefaultChartPreference.ShowCursor = Converter.ToBoolean(tb.Rows[0]["ShowCursor"] + "", true);
                    SystemConfig.DefaultChartPreference.ShowPriceLine = Converter.ToBoolean(tb.Rows[0]["ShowPriceLine"] + "", true);
                    SystemConfig.DefaultChartPreference.IsPosLineEmpty = Converter.ToBoolean(tb.Rows[0]["IsPosLineEmpty"] + "", false);
                    SystemConfig.DefaultChartPreference.IsNagLineEmpty = Converter.ToBoolean(tb.Rows[0]["IsNagLineEmpty"] + "", false);
                    SystemConfig.DefaultChartPreference.IsAmerica = Converter.ToBoolean(tb.Rows[0]["IsAmerica"] + "", false);
                    // Colors are stored as HTML color strings, so "#FF0000" gives red, while an
                    // unreadable value uses the default given as the second argument.
                    SystemConfig.DefaultChartPreference.Background = ColorFromHtml(tb.Rows[0]["Background"], System.Drawing.Color.Black);
                    SystemConfig.DefaultChartPreference.GridLineColor = ColorFromHtml(tb.Rows[0]["GridLineColor"], System.Drawing.Color.FromArgb(46, 46, 46));
                    SystemConfig.DefaultChartPreference.PriceLineColor = ColorFromHtml(tb.Rows[0]["PriceLineColor"], System.Drawing.Color.Red);
                    SystemConfig.DefaultChartPreference.XisColor = ColorFromHtml(tb.Rows[0]["XisColor"], System.Drawing.Color.FromArgb(192, 192, 192));
                    SystemConfig.DefaultChartPreference.CursorColor = ColorFromHtml(tb.Rows[0]["CursorColor"], System.Drawing.Color.White);
                    SystemConfig.DefaultChartPreference.PosColor = ColorFromHtml(tb.Rows[0]["PosColor"], System.Drawing.Color.FromArgb(222, 0, 0));
                    SystemConfig.DefaultChartPreference.NagColor = ColorFromHtml(tb.Rows[0]["NagColor"], System.Drawing.Color.FromArgb(220, 0, 201, 0));
                    SystemConfig.DefaultChartPreference.TickColor = ColorFromHtml(tb.Rows[0]["TickColor"], System.Drawing.Color.White);
                }
            }
            catch (Exception)
            { }
        }

        //创建主窗口
        private void CreateMainWindow()
        {
            try
            {
                main = new MainWindow();
                Application.Current.MainWindow = main;
                // With this mode, closing the main window ends the application, so this loading
                // window can close without shutting it down.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch { }
        }

        //初始化菜单窗口
        private void LoadModules()
        {
            // Skipped when the main window failed to build.
            if (main != null) main.LoadPages();
        }

        //加载当前皮肤
        private void LoadSkin()
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Covers the case where the window closes before the worker has cleared itself.
            if (worker != null) worker.Dispose();
        }

        private System.Drawing.Color ColorFromHtml(object value, System.Drawing.Color defaultColor)
        {
            // Null gives the default at once; text that ColorTranslator.FromHtml rejects also
            // yields the default instead of throwing.
            if (value == null) return defaultColor;
            try
            {
                return System.Drawing.ColorTranslator.FromHtml(value.ToString());
            }
            catch
            {
                return defaultColor;
            }
        }
    }
}
