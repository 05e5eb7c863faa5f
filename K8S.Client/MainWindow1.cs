#pragma warning disable 1591

namespace K8S.Client {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using AvalonDock.Layout;
    using K8S.Common;
    
    
    /// <summary>
    /// MainWindow1
    /// </summary>
    public class MainWindow1 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        private System.Windows.Controls.Primitives.Popup popProducts;
        
        private System.Windows.Controls.Primitives.Popup popLock;
        
        private System.Windows.Media.ImageBrush brushSignal;
        
        private System.Windows.Media.ImageBrush brushNoSignal;
        
        internal System.Windows.Controls.Grid gridMenu;
        
        private System.Windows.Controls.MenuItem itemProductList;
        
        private System.Windows.Controls.MenuItem itemAnnounce;
        
        private System.Windows.Controls.MenuItem itemEmail;
        
        private System.Windows.Controls.MenuItem itemAnalysis;
        
        private System.Windows.Controls.MenuItem itemNews;
        
        private System.Windows.Controls.MenuItem itemMarketOrder;
        
        private System.Windows.Controls.MenuItem itemEntrustOrder;
        
        private System.Windows.Controls.MenuItem itemHistoryOrder;
        
        private System.Windows.Controls.MenuItem itemOrderStatistics;
        
        internal System.Windows.Controls.MenuItem itemThunder;
        
        private System.Windows.Controls.MenuItem itemSingleClick;
        
        private System.Windows.Controls.MenuItem itemDoubleClick;
        
        private System.Windows.Controls.MenuItem itemDisableClick;
        
        private System.Windows.Controls.MenuItem itemVoice;
        
        internal System.Windows.Controls.MenuItem itemSkinBlack;
        
        internal System.Windows.Controls.MenuItem itemSkinBlue;
        
        internal System.Windows.Controls.MenuItem itemTemplate;
        
        internal System.Windows.Controls.MenuItem menuCash;
        
        internal System.Windows.Controls.MenuItem itemFullScreen;
        
        internal System.Windows.Controls.MenuItem itemWindowMode;
        
        private System.Windows.Controls.MenuItem itemLayoutAnalysis;
        
        private System.Windows.Controls.MenuItem itemLayoutChart;
        
        private System.Windows.Controls.MenuItem itemLayoutChartTrade;
        
        internal System.Windows.Controls.ColumnDefinition colFlash;
        
        internal System.Windows.Controls.Border itemNewOrder1;
        
        internal System.Windows.Controls.TextBlock blockTimer;
        
        internal System.Windows.Controls.Border borderThunder;
        
        internal System.Windows.Controls.TextBlock blockTrade;
        
        internal System.Windows.Controls.TextBlock blockVoice;
        
        internal System.Windows.Controls.TextBlock blockLayout;
        
        internal System.Windows.Controls.TextBlock blockWindow;
        
        internal AvalonDock.DockingManager dmProducts;
        
        internal AvalonDock.Layout.LayoutDocumentPane paneProductList;
        
        internal AvalonDock.DockingManager dmAnnounce;
        
        internal AvalonDock.Layout.LayoutDocumentPane paneAnnounce;
        
        internal AvalonDock.DockingManager dmNews;
        
        internal AvalonDock.Layout.LayoutDocumentPane paneNews;
        
        internal AvalonDock.DockingManager dmCharts;
        
        internal AvalonDock.Layout.LayoutPanel panel;
        
        internal AvalonDock.Layout.LayoutDocumentPane paneKLine;
        
        internal AvalonDock.DockingManager dmOrders;
        
        internal AvalonDock.Layout.LayoutDocumentPane paneOrderList;
        
        internal System.Windows.Controls.Grid gridUserInfo;
        
        internal System.Windows.Controls.TextBlock txtSignal;
        
        internal System.Windows.Controls.Border borderWarn;
        
        private bool _contentLoaded;

        private System.Windows.GridLength col0 = new GridLength(0);

        private System.Windows.GridLength col30 = new GridLength(30);
        #region 初始化及定义相关变量

        public MainWindow1() {
            this.InitializeComponent();
            this.InitializeUIElements();
            this.RegistStaticEvent();
            this.InitializeResource();
            //加载用户信息表
            gridUserInfo.DataContext = Model.UserInfoProvider.User;
        }

        /// <summary>
        /// 初始化状态图标资源
        /// </summary>
        public void InitializeResource() {
            brushSignal = this.FindResource("BrushSignal") as ImageBrush;
            brushNoSignal = this.FindResource("BrushNoSignal") as ImageBrush;
        }

        /// <summary>
        /// 初始化静态类中的相关事件
        /// </summary>
        public void RegistStaticEvent() {
            //注册HTTP事件
            HttpHelper.RemoteServerDisConnect += delegate {
                Model.SystemConfig.TradeServerConnected = false;
            };
            HttpHelper.RemoteServerReConnect += delegate {
                Model.SystemConfig.TradeServerConnected = true;
            };
            Model.SystemConfig.ClickCountChanged += delegate(int clickCount) {
                ToggleClick();
            };
            Model.SystemConfig.EnableVoiceChanged += delegate(bool enable) {
                ToggleVoice();
            };
            Model.SystemConfig.LayOutChanged += delegate(int layout) {
                ToggleLayout();
            };
            Model.SystemConfig.SkinChanged += delegate(string skin) {
                ToggleSkin();
            };
            Model.SystemConfig.ServerConnectionChanged += delegate(bool val) {
                this.Dispatcher.Invoke(new Action(delegate {
                    if (val) {
                        txtSignal.ToolTip = "与服务器连接正常";
                        txtSignal.Background = brushSignal;
                    }
                    else {
                        txtSignal.ToolTip = "与服务器连接失败";
                        txtSignal.Background = brushNoSignal;
                    }
                }
                    ));
            };
            Model.SystemConfig.WindowStyleChanged += delegate(WindowStyle state) {
                ToggleWindowState();
            };
            SystemLock.TimeoutChanged += delegate(long timeout) {
                ToggleTimeOut();
            };
            Model.UserInfoProvider.User.FlashTradeChanged += delegate(string allow) {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    if (allow == "true")
                    {
                        colFlash.Width = this.col30;
                        itemThunder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        colFlash.Width = this.col0;
                        itemThunder.Visibility = Visibility.Collapsed;
                    }
                }));

                
            };
        }

        private void ToggleSkin() {
            try {
                itemSkinBlack.IsChecked = false;
                itemSkinBlue.IsChecked = false;
                Application.Current.Resources.MergedDictionaries[0] =
                    new ResourceDictionary {
                        Source = new Uri("pack://application:,,,/Themes/" + Model.SystemConfig.Skin + "Skin.xaml", UriKind.Absolute)
                    };
                //界面调整
                if (Model.SystemConfig.Skin == "Blue") {
                    dmProducts.Theme = new AvalonDock.Themes.BlueTheme();
                }
                else if (Model.SystemConfig.Skin == "Black") {
                    dmProducts.Theme = new AvalonDock.Themes.MetroTheme();
                }
                 //隔行变色

                Orders.OrderStatistic.ChangeBackground();
                Orders.MarketOrderList.ChangeBackground();
                Orders.EntrustOrderList.ChangeBackground();
                Orders.HistoryOrderList.ChangeBackground();

                if (Model.SystemConfig.Skin == "Black") {
                    itemSkinBlack.IsChecked = true;
                }
                else if (Model.SystemConfig.Skin == "Blue") {
                    itemSkinBlue.IsChecked = true;
                }
            }
            catch {
            }
        }

        private void ToggleLayout() {
            string strBrush = "BrushLayout" + Model.SystemConfig.Layout;
            blockLayout.Background = this.FindResource(strBrush) as ImageBrush;
        }

        /// <summary>
        /// 加载所有页并布局
        /// </summary>
        public void LoadPages() {
            LayoutDocument document = null;

            //产品列表
            document = Products.Products.GetSingle();
            this.paneProductList.Children.Add(document);

            //持仓总计
            document = Orders.OrderStatistic.GetSingle();
            this.paneNews.Children.Add(document);

            //在手，委托，历史订单
            document = Orders.MarketOrderList.GetSingle();
            this.paneOrderList.Children.Add(document);
            document = Orders.EntrustOrderList.GetSingle();
            this.paneOrderList.Children.Add(document);
            document = Orders.HistoryOrderList.GetSingle();
            this.paneOrderList.Children.Add(document);

            //系统公告，市场分析，财经
            document = News.Announce.GetSingle();
            this.paneAnnounce.Children.Add(document);
            document = News.Analysis.GetSingle();
            this.paneAnnounce.Children.Add(document);
            document = News.News.GetSingle();
            this.paneAnnounce.Children.Add(document);
        }

        /// <summary>
        /// 初始化UI控件至静态类，用于其他类型调用
        /// </summary>
        public void InitializeUIElements() {
            Model.UIElements.ItemProductList = itemProductList;
            Model.UIElements.ItemAnnounce = itemAnnounce;
            Model.UIElements.ItemEmail = itemEmail;
            Model.UIElements.ItemAnalysis = itemAnalysis;
            Model.UIElements.ItemNews = itemNews;
            Model.UIElements.ItemMarketOrder = itemMarketOrder;
            Model.UIElements.ItemEnOrder = itemEntrustOrder;
            Model.UIElements.ItemHistoryOrder = itemHistoryOrder;
            Model.UIElements.ItemOrderStatistics = itemOrderStatistics;
            Model.UIElements.StockPanel = paneKLine;
        }
        #endregion

        #region 菜单处理

        /// <summary>
        /// 加载菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_ItemClick(object sender, RoutedEventArgs e) {
            MenuItem mi = sender as MenuItem;
            if (mi != null) {
                string itemTag = mi.Tag.ToString().ToLower();
                switch (itemTag) {
                    case "order":
                        Orders.CreateOrderManager.Create();
                        //新单
                        break;
                    case "pwd":
                        //修改密码
                        this.ModifyPwd();
                        break;
                    case "exit":
                        //退出
                        this.Exit();
                        break;
                    case "click":
                        //快捷设置
                        ClickSetting click = new ClickSetting();
                        click.Owner = this;
                        click.ShowDialog();
                        break;
                    case "system":
                        //系统提示
                        Model.SystemConfig.EnableVoice = mi.IsChecked;
                        break;
                    case "history":
                    case "market":
                        //历史报告
                        //持仓报告
                        Orders.ReportWindow window = null;
                        if (itemTag == "history") {
                            window = new Orders.ReportWindow(2);
                        }
                        else {
                            if (itemTag == "market") {
                                window = new Orders.ReportWindow(1);
                            }
                        }

                        if (window != null) {
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;                            
                            window.Owner = this;
                            window.ShowDialog();
                        }
                        break;
                    case "none":
                    case "window":
                        if (itemTag == "window")
                        {
                            Model.SystemConfig.WindowStyle = WindowStyle.SingleBorderWindow;
                        }
                        else
                        {
                            Model.SystemConfig.WindowStyle = WindowStyle.None;
                        }

                        break;
                    case "black":
                    case "blue":
                        mi.IsChecked = true;
                        if (itemTag == "black")
                        {
                            Model.SystemConfig.Skin = "Black";
                        }
                        else
                        {
                            if (itemTag == "blue")
                            {
                                Model.SystemConfig.Skin = "Blue";
                            }
                        }
                        break;
                    case "1":
                    case "2":
                    case "3":
                        Model.SystemConfig.Layout = int.Parse(itemTag);
                        break;
                    case "module":
                        string moduleName = mi.Header.ToString().Trim();
                        LoadPageByName(moduleName);
                        mi.IsChecked = true;
                        break;
                    case "template":
                        //模板配置
                        Products.ChartTemplateSetting setting = new Products.ChartTemplateSetting();                        
                        setting.Owner = this;
                        setting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        setting.ShowDialog();
                        break;
                    case "cash":
                        string url = string.Format("http://{0}:886/Index/Login", HttpHelper.IP);
                        try
                        {
                            System.Diagnostics.Process.Start(url);
                        }
                        catch {
                            
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 加载面板
        /// </summary>
        /// <param name="header"></param>
        private void LoadPageByName(string header) {
            LayoutDocument document = null;
            if (header == "产品列表") {
                document = Products.Products.GetSingle();
                if (this.paneProductList.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneProductList.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "持仓总计") {
                document = Orders.OrderStatistic.GetSingle();
                if (this.paneNews.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneNews.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "在手订单") {
                document = Orders.MarketOrderList.GetSingle();
                if (this.paneOrderList.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneOrderList.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "委托订单") {
                document = Orders.EntrustOrderList.GetSingle();
                if (this.paneOrderList.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneOrderList.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "历史订单") {
                document = Orders.HistoryOrderList.GetSingle();
                if (this.paneOrderList.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneOrderList.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "系统公告") {
                document = News.Announce.GetSingle();
                if (this.paneAnnounce.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneAnnounce.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "市场分析") {
                document = News.Analysis.GetSingle();
                if (this.paneAnnounce.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneAnnounce.Children.Add(document);
                    document.IsActive = true;
                }
            }
            else if (header == "财经新闻") {
                document = News.News.GetSingle();
                if (this.paneAnnounce.Children.Contains(document)) {
                    document.IsActive = true;
                }
                else {
                    this.paneAnnounce.Children.Add(document);
                    document.IsActive = true;
                }
            }
        }
        #endregion

        #region 工具条内容设置处理

        /// <summary>
        /// 调整窗口状态
        /// </summary>
        private void ToggleWindowState() {
            if (Model.SystemConfig.WindowStyle == WindowStyle.SingleBorderWindow) {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = WindowState.Normal;

                string strBrush = "BrushWindow" + this.WindowState.ToString();
                blockWindow.Background = (this.FindResource(strBrush) as ImageBrush);
                blockWindow.ToolTip = "窗口模式";
                itemFullScreen.IsChecked = false;
                itemWindowMode.IsChecked = true;
            }
            else {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;

                string strBrush = "BrushWindow" + this.WindowState.ToString();
                blockWindow.Background = (this.FindResource(strBrush) as ImageBrush);
                blockWindow.ToolTip = "全屏模式";
                itemFullScreen.IsChecked = true;
                itemWindowMode.IsChecked = false;
            }
        }

        /// <summary>
        /// 调整闪电交易状态
        /// </summary>
        private void ToggleClick() {
            foreach (MenuItem mi in itemThunder.Items) {
                mi.IsChecked = false;
            }

            string img = "BrushClick" + Model.SystemConfig.ClickCount;
            blockTrade.Background = this.FindResource(img) as ImageBrush;
            if (Model.SystemConfig.ClickCount == 0) {
                itemDisableClick.IsChecked = true;
                blockTrade.ToolTip = "禁止闪电交易";
            }
            else if (Model.SystemConfig.ClickCount == 1) {
                itemSingleClick.IsChecked = true;
                blockTrade.ToolTip = "单击闪电交易";
            }
            else if (Model.SystemConfig.ClickCount == 2) {
                itemDoubleClick.IsChecked = true;
                blockTrade.ToolTip = "双击闪电交易";
            }
        }

        /// <summary>
        /// 切换语音状态
        /// </summary>
        private void ToggleVoice() {
            itemVoice.IsChecked = Model.SystemConfig.EnableVoice;
            string strBrush = "BrushVoice" + Model.SystemConfig.EnableVoice;
            blockVoice.Background = this.FindResource(strBrush) as ImageBrush;
            if (Model.SystemConfig.EnableVoice) {
                blockVoice.ToolTip = "开启语音";
            }
            else {
                blockVoice.ToolTip = "关闭语音";
            }
        }

        /// <summary>
        /// 处理菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            FrameworkElement element = sender as FrameworkElement;
            string tag = element.Tag.ToString();

            switch (tag) {
                case "clickcount":
                    ClickSetting setting = new ClickSetting();
                    setting.Owner = this;
                    setting.ShowDialog();
                    break;
                case "voice":
                    Model.SystemConfig.EnableVoice = !Model.SystemConfig.EnableVoice;
                    break;
                case "newchart":
                    if (popProducts == null) {
                        popProducts = gridMenu.FindResource("popProductList") as Popup;
                    }
                    if (popProducts != null) {
                        ListBox listBox = (popProducts.Child as Border).Child as ListBox;
                        if (listBox != null && listBox.Items.Count == 0) {
                            this.LoadProducts(listBox);
                        }
                        popProducts.PlacementTarget = sender as UIElement;
                        popProducts.IsOpen = true;
                        popProducts.VerticalOffset = 8;
                        popProducts.HorizontalOffset = -35;
                        popProducts.Placement = PlacementMode.Bottom;
                    }
                    break;
                case "timer":
                    //系统锁定时间
                    if (popLock == null) {
                        popLock = gridMenu.FindResource("popLock") as System.Windows.Controls.Primitives.Popup;
                    }
                    popLock.PlacementTarget = sender as UIElement;
                    popLock.IsOpen = true;
                    popLock.VerticalOffset = 8;
                    popLock.HorizontalOffset = -35;
                    popLock.Placement = PlacementMode.Bottom;
                    break;
                case "layout":
                    int index = Model.SystemConfig.Layout;
                    if (Model.SystemConfig.Layout < 1) index = 1;
                    if (Model.SystemConfig.Layout > 3) index = 3;
                    index = (index + 1) % 4;
                    if (index == 0) index = 1;
                    Model.SystemConfig.Layout = index;
                    break;
                case "video":
                    News.Video video = News.Video.GetSingle();
                    video.Show();
                    break;
                case "neworder":
                    //新单
                    Orders.CreateOrderManager.Create();
                    break;
                case "dock":
                    //设置悬浮为锚定
                    this.Dock();
                    break;
                case "window":
                    //切换全屏
                    if (Model.SystemConfig.WindowStyle == WindowStyle.SingleBorderWindow) {
                        Model.SystemConfig.WindowStyle = WindowStyle.None;
                    }
                    else {
                        Model.SystemConfig.WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                    break;
                case "close":
                    //退出
                    this.Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 将悬浮窗口锚定
        /// </summary>
        private void Dock() {
            List<LayoutDocument> floatingDocuments = new List<LayoutDocument>();
            foreach (ILayoutControl layoutControl in dmProducts.FloatingWindows) {
                LayoutDocumentFloatingWindow window = layoutControl.Model as LayoutDocumentFloatingWindow;
                if (window != null) {
                    foreach (var child in window.Children) {
                        LayoutDocument document = (LayoutDocument)child;
                        floatingDocuments.Add(document);
                    }
                }
            }
            foreach (ILayoutControl layoutControl in dmNews.FloatingWindows) {
                LayoutDocumentFloatingWindow window = layoutControl.Model as LayoutDocumentFloatingWindow;
                if (window != null) {
                    foreach (var child in window.Children) {
                        LayoutDocument document = (LayoutDocument)child;
                        floatingDocuments.Add(document);
                    }
                }
            }
            foreach (ILayoutControl layoutControl in dmAnnounce.FloatingWindows) {
                LayoutDocumentFloatingWindow window = layoutControl.Model as LayoutDocumentFloatingWindow;
                if (window != null) {
                    foreach (var child in window.Children) {
                        LayoutDocument document = (LayoutDocument)child;
                        floatingDocuments.Add(document);
                    }
                }
            }
            foreach (ILayoutControl layoutControl in dmCharts.FloatingWindows) {
                LayoutDocumentFloatingWindow window = layoutControl.Model as LayoutDocumentFloatingWindow;
                if (window != null) {
                    foreach (var child in window.Children) {
                        LayoutDocument document = (LayoutDocument)child;
                        floatingDocuments.Add(document);
                    }
                }
            }
            foreach (ILayoutControl layoutControl in dmOrders.FloatingWindows) {
                LayoutDocumentFloatingWindow window = layoutControl.Model as LayoutDocumentFloatingWindow;
                if (window != null) {
                    foreach (var child in window.Children) {
                        LayoutDocument document = (LayoutDocument)child;
                        floatingDocuments.Add(document);
                    }
                }
            }

            foreach (LayoutDocument floatingDocument in floatingDocuments) {
                floatingDocument.DockAsDocument();
            }
        }

        /// <summary>
        /// 加载可用品种
        /// </summary>
        /// <param name="panel"></param>
        private void LoadProducts(ListBox panel) {
            MenuItem menuItem;            
            foreach (var product in Model.ProductInfoProvider.ProductList) {
                menuItem = new MenuItem();
                menuItem.Header = product.ProductName;
                menuItem.Tag = product;
                menuItem.MouseDoubleClick +=
                    delegate(object sender, MouseButtonEventArgs e) {
                        try {
                            MenuItem item = sender as MenuItem;
                            if (product != null) {
                                Products.StockPage.AddStock(item.Tag as Model.DataModel.ProductInfo);
                                popProducts.IsOpen = false;
                            }
                        }
                        catch {
                        }
                    };
                panel.Items.Add(menuItem);
            }
        }
        #endregion

        #region 定时锁定处理

        /// <summary>
        /// 设置系统锁定时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void interval_Click(object sender, RoutedEventArgs e) {
            long interval = -1;
            if (!long.TryParse((sender as MenuItem).Tag.ToString(), out interval)) interval = -1;
            SystemLock.TimeOut = interval;
            ToggleTimeOut();
            popLock.IsOpen = false;
        }

        /// <summary>
        /// 切换时间显示的状态
        /// </summary>
        private void ToggleTimeOut() {
            if (popLock == null) {
                popLock = gridMenu.FindResource("popLock") as Popup;
            }
            ListBox panel = (popLock.Child as Border).Child as ListBox;
            foreach (MenuItem item in panel.Items) {
                item.IsChecked = false;
                if (item.Tag.ToString() == SystemLock.TimeOut.ToString()) {
                    item.IsChecked = true;
                    blockTimer.ToolTip = "系统锁定：" + item.Header;
                }
            }
            string strBrush = "";
            if (SystemLock.TimeOut == -1) {
                strBrush = "BrushWarnFalse";
            }
            else {
                strBrush = "BrushWarnTrue";
            }
            blockTimer.Background = (this.FindResource(strBrush) as ImageBrush);
        }
        #endregion

        #region 悬浮窗口

        private void blockInfo_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void blockInfo_MouseEnter(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// 离开弹出窗口时，关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Popup_MouseLeave(object sender, MouseEventArgs e) {
            (sender as Popup).IsOpen = false;
        }
        #endregion 悬浮窗口

        /// <summary>
        /// 保存用户首选项，关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (Model.SystemConfig.ForceToExit) {
                //如果是允许强制退出，比如系统注销，则不询问
                this.SaveSystemPreference();
                HttpHelper.DownloadStringAsync("User", "Query1002", new {
                    UserID = Model.UserInfoProvider.User.ID
                }, null);
            }
            else {
                //如果是用户点击退出菜单，则询问
                bool? confirm = Controls.ConfirmDialog.Show("确定要退出系统吗？", "提示");
                if (confirm.HasValue && confirm.Value) {
                    //保存系统退出时间
                    this.SaveSystemPreference();
                    HttpHelper.DownloadStringAsync("User", "Query1002", new {
                        UserID = Model.UserInfoProvider.User.ID
                    }, null);
                }
                else {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 保存系统首选项
        /// </summary>
        private void SaveSystemPreference() {
            string sql = "select count(*) from sysprefs;";
            int count = Common.Converter.ToInt(SQLiteHelper.ExecuteScalar(sql), 0);
            if (count == 0) {
                sql = "insert into sysprefs(SleepInterval,ClickCount,EnableVoice,Layout,Skin) values(@SleepInterval,@ClickCount,@EnableVoice,@Layout,@Skin);";
                SQLiteHelper.ExecuteNonQuery(sql, new System.Data.SQLite.SQLiteParameter("@SleepInterval", SystemLock.TimeOut),
                                                  new System.Data.SQLite.SQLiteParameter("@ClickCount", Model.SystemConfig.ClickCount),
                                                  new System.Data.SQLite.SQLiteParameter("@EnableVoice", Model.SystemConfig.EnableVoice ? 1 : 0),
                                                  new System.Data.SQLite.SQLiteParameter("@Layout", Model.SystemConfig.Layout),
                                                  new System.Data.SQLite.SQLiteParameter("@Skin", Model.SystemConfig.Skin));
            }
            else {
                sql = "update sysprefs set SleepInterval=@SleepInterval,ClickCount=@ClickCount,EnableVoice=@EnableVoice,Layout=@Layout,Skin=@Skin";
                SQLiteHelper.ExecuteNonQuery(sql, new System.Data.SQLite.SQLiteParameter("@SleepInterval", SystemLock.TimeOut),
                                                new System.Data.SQLite.SQLiteParameter("@ClickCount", Model.SystemConfig.ClickCount),
                                                new System.Data.SQLite.SQLiteParameter("@EnableVoice", Model.SystemConfig.EnableVoice ? 1 : 0),
                                                new System.Data.SQLite.SQLiteParameter("@Layout", Model.SystemConfig.Layout),
                                                new System.Data.SQLite.SQLiteParameter("@Skin", Model.SystemConfig.Skin));
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        private void ModifyPwd() {
            SetPwd win = new SetPwd();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        private void Exit() {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/K8S.Client;component/mainwindow1.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            return;
            case 2:
            this.gridMenu = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            
            #line 110 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Primitives.Popup)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Popup_MouseLeave);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 217 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Primitives.Popup)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Popup_MouseLeave);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 244 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 249 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 254 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 259 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 265 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            
            #line 270 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.interval_Click);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 287 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 12:
            
            #line 292 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 13:
            
            #line 297 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 14:
            this.itemProductList = ((System.Windows.Controls.MenuItem)(target));
            
            #line 302 "..\..\MainWindow.xaml"
            this.itemProductList.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 15:
            this.itemAnnounce = ((System.Windows.Controls.MenuItem)(target));
            
            #line 307 "..\..\MainWindow.xaml"
            this.itemAnnounce.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 16:
            this.itemEmail = ((System.Windows.Controls.MenuItem)(target));
            
            #line 312 "..\..\MainWindow.xaml"
            this.itemEmail.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 17:
            this.itemAnalysis = ((System.Windows.Controls.MenuItem)(target));
            
            #line 317 "..\..\MainWindow.xaml"
            this.itemAnalysis.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 18:
            this.itemNews = ((System.Windows.Controls.MenuItem)(target));
            
            #line 322 "..\..\MainWindow.xaml"
            this.itemNews.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 19:
            this.itemMarketOrder = ((System.Windows.Controls.MenuItem)(target));
            
            #line 327 "..\..\MainWindow.xaml"
            this.itemMarketOrder.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 20:
            this.itemEntrustOrder = ((System.Windows.Controls.MenuItem)(target));
            
            #line 332 "..\..\MainWindow.xaml"
            this.itemEntrustOrder.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 21:
            this.itemHistoryOrder = ((System.Windows.Controls.MenuItem)(target));
            
            #line 337 "..\..\MainWindow.xaml"
            this.itemHistoryOrder.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 22:
            this.itemOrderStatistics = ((System.Windows.Controls.MenuItem)(target));
            
            #line 342 "..\..\MainWindow.xaml"
            this.itemOrderStatistics.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 23:
            this.itemThunder = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 24:
            this.itemSingleClick = ((System.Windows.Controls.MenuItem)(target));
            
            #line 358 "..\..\MainWindow.xaml"
            this.itemSingleClick.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 25:
            this.itemDoubleClick = ((System.Windows.Controls.MenuItem)(target));
            
            #line 363 "..\..\MainWindow.xaml"
            this.itemDoubleClick.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 26:
            this.itemDisableClick = ((System.Windows.Controls.MenuItem)(target));
            
            #line 368 "..\..\MainWindow.xaml"
            this.itemDisableClick.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 27:
            this.itemVoice = ((System.Windows.Controls.MenuItem)(target));
            
            #line 374 "..\..\MainWindow.xaml"
            this.itemVoice.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 28:
            this.itemSkinBlack = ((System.Windows.Controls.MenuItem)(target));
            
            #line 379 "..\..\MainWindow.xaml"
            this.itemSkinBlack.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 29:
            this.itemSkinBlue = ((System.Windows.Controls.MenuItem)(target));
            
            #line 384 "..\..\MainWindow.xaml"
            this.itemSkinBlue.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 30:
            this.itemTemplate = ((System.Windows.Controls.MenuItem)(target));
            
            #line 393 "..\..\MainWindow.xaml"
            this.itemTemplate.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 31:
            this.menuCash = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 32:
            
            #line 432 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 33:
            
            #line 440 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 34:
            
            #line 448 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 35:
            this.itemFullScreen = ((System.Windows.Controls.MenuItem)(target));
            
            #line 452 "..\..\MainWindow.xaml"
            this.itemFullScreen.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 36:
            this.itemWindowMode = ((System.Windows.Controls.MenuItem)(target));
            
            #line 457 "..\..\MainWindow.xaml"
            this.itemWindowMode.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 37:
            this.itemLayoutAnalysis = ((System.Windows.Controls.MenuItem)(target));
            
            #line 462 "..\..\MainWindow.xaml"
            this.itemLayoutAnalysis.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 38:
            this.itemLayoutChart = ((System.Windows.Controls.MenuItem)(target));
            
            #line 467 "..\..\MainWindow.xaml"
            this.itemLayoutChart.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 39:
            this.itemLayoutChartTrade = ((System.Windows.Controls.MenuItem)(target));
            
            #line 472 "..\..\MainWindow.xaml"
            this.itemLayoutChartTrade.Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 40:
            
            #line 493 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menu_ItemClick);
            
            #line default
            #line hidden
            return;
            case 41:
            this.colFlash = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 42:
            
            #line 564 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 43:
            this.itemNewOrder1 = ((System.Windows.Controls.Border)(target));
            
            #line 569 "..\..\MainWindow.xaml"
            this.itemNewOrder1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 44:
            
            #line 573 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 45:
            this.blockTimer = ((System.Windows.Controls.TextBlock)(target));
            
            #line 577 "..\..\MainWindow.xaml"
            this.blockTimer.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 46:
            this.borderThunder = ((System.Windows.Controls.Border)(target));
            return;
            case 47:
            this.blockTrade = ((System.Windows.Controls.TextBlock)(target));
            
            #line 584 "..\..\MainWindow.xaml"
            this.blockTrade.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 48:
            this.blockVoice = ((System.Windows.Controls.TextBlock)(target));
            
            #line 587 "..\..\MainWindow.xaml"
            this.blockVoice.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 49:
            this.blockLayout = ((System.Windows.Controls.TextBlock)(target));
            
            #line 590 "..\..\MainWindow.xaml"
            this.blockLayout.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 50:
            
            #line 593 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 51:
            this.blockWindow = ((System.Windows.Controls.TextBlock)(target));
            
            #line 598 "..\..\MainWindow.xaml"
            this.blockWindow.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 52:
            
            #line 612 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 53:
            this.dmProducts = ((AvalonDock.DockingManager)(target));
            return;
            case 54:
            this.paneProductList = ((AvalonDock.Layout.LayoutDocumentPane)(target));
            return;
            case 55:
            this.dmAnnounce = ((AvalonDock.DockingManager)(target));
            return;
            case 56:
            this.paneAnnounce = ((AvalonDock.Layout.LayoutDocumentPane)(target));
            return;
            case 57:
            this.dmNews = ((AvalonDock.DockingManager)(target));
            return;
            case 58:
            this.paneNews = ((AvalonDock.Layout.LayoutDocumentPane)(target));
            return;
            case 59:
            this.dmCharts = ((AvalonDock.DockingManager)(target));
            return;
            case 60:
            this.panel = ((AvalonDock.Layout.LayoutPanel)(target));
            return;
            case 61:
            this.paneKLine = ((AvalonDock.Layout.LayoutDocumentPane)(target));
            return;
            case 62:
            this.dmOrders = ((AvalonDock.DockingManager)(target));
            return;
            case 63:
            this.paneOrderList = ((AvalonDock.Layout.LayoutDocumentPane)(target));
            return;
            case 64:
            this.gridUserInfo = ((System.Windows.Controls.Grid)(target));
            return;
            case 65:
            this.txtSignal = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 66:
            this.borderWarn = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
