/*
 * Main trading window: it hooks global configuration, connection and user events to its own UI,
 * fills the AvalonDock panes with singleton documents, routes menu and toolbar clicks by their Tag
 * strings, and saves preferences to SQLite when the window closes. Most clicks do not change the
 * UI directly; they set a static SystemConfig or SystemLock property, and the matching Toggle
 * method then updates check marks, tooltips and icon brushes when that property's change event
 * fires. The constructor's order matters: LoadPages reads the UIElements slots that
 * InitializeUIElements fills. The server-connection handler uses the brushes that
 * InitializeResource loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AvalonDock;
using AvalonDock.Layout;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using K8S.News;
using K8S.Orders;
using K8S.Products;

namespace K8S.Client
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Both popups are fetched from gridMenu's resources on first use and then cached; popLock
		/// is shared by the timer button, interval_Click and ToggleTimeOut.
		/// </summary>
		Popup popProducts;
		Popup popLock;
		/// <summary>
		/// Tooltip brushes for the connection indicator, swapped by the ServerConnectionChanged
		/// handler.
		/// </summary>
		ImageBrush brushSignal;
		ImageBrush brushNoSignal;

		public MainWindow()
		{
			InitializeComponent();
			//初始化UI组件的访问接口
			InitializeUIElements();
			//注册常用全局静态类的事件
			RegistStaticEvent();
			//初始化静态资源
			InitializeResource();
			// The user-info grid binds straight to the shared UserInfoProvider.User object, so it
			// reflects whatever that object holds when the window is built.
			this.gridUserInfo.DataContext = UserInfoProvider.User;
		}

		/// <summary>
		/// 初始化静态资源字典中的项
		/// </summary>
		public void InitializeResource()
		{
			// The 'as' cast yields null if the resource exists but is not an ImageBrush;
			// FindResource itself throws when the key is missing.
			brushSignal = this.FindResource("BrushSignal") as ImageBrush;
			brushNoSignal = this.FindResource("BrushNoSignal") as ImageBrush;
		}

		/// <summary>
		/// 注册静态对象事件
		/// </summary>
		public void RegistStaticEvent()
		{
			// The HTTP helper's disconnect and reconnect callbacks only record the flag in
			// SystemConfig; the icon is updated by the ServerConnectionChanged handler below.
			HttpHelper.RemoteServerDisConnect += () =>
			{
				//记录服务有效性状态
				SystemConfig.TradeServerConnected = false;
			};
			HttpHelper.RemoteServerReConnect += () =>
			{
				//记录服务有效性状态
				SystemConfig.TradeServerConnected = true;
			};
			//系统配置发生变化的委托
			SystemConfig.ClickCountChanged += (clickCount) =>
			{
				// Each configuration event is answered by rereading the current SystemConfig value
				// inside the Toggle method, so the lambda's argument is not used.
				ToggleClick();
			};

			SystemConfig.EnableVoiceChanged += (enable) =>
			{
				ToggleVoice();
			};

			SystemConfig.LayOutChanged += (layout) =>
			{
				ToggleLayout();
			};

			SystemConfig.SkinChanged += (skin) =>
			{
				ToggleSkin();
			};

			SystemConfig.ServerConnectionChanged += (val) =>
			{
				// Dispatcher.Invoke runs the tooltip and brush change on the window's thread, so
				// this handler also works when the event is raised from another thread.
				this.Dispatcher.Invoke(new Action(() =>
				                       	{
				                       		if (val)
				                       		{
				                       			txtSignal.ToolTip = "与服务器连接正常";
				                       			txtSignal.Background = brushSignal;
				                       		}
				                       		else
				                       		{
				                       			txtSignal.ToolTip = "与服务器连接失败";
				                       			txtSignal.Background = brushNoSignal;
				                       		}
				                       	}));
			};

			SystemConfig.WindowStyleChanged += (state) =>
			{
				ToggleWindowState();
			};

			SystemLock.TimeoutChanged += (timeout) =>
			{
				ToggleTimeOut();
			};

			UserInfoProvider.User.FlashTradeChanged += (allow) =>
			{
				// The flag arrives as a string; only the exact value "true" shows the flash-trade
				// border and menu, and anything else, including null, hides both.
				this.Dispatcher.Invoke(new Action(() =>
				{
					if (allow=="true")
					{
						this.borderThunder.Visibility = this.itemThunder.Visibility = Visibility.Visible;
					}
					else
					{
						this.borderThunder.Visibility = this.itemThunder.Visibility = Visibility.Collapsed;
					}
				}));
			};
		}

		/// <summary>
		/// 切换皮肤
		/// </summary>
		void ToggleSkin()
		{
			// Any exception is swallowed, so a missing theme file leaves the old skin in place.
			try
			{
				// Both skin checks are cleared before loading; if the load fails they stay
				// cleared, because the re-check step below is never reached.
				itemSkinBlack.IsChecked = false;
				itemSkinBlue.IsChecked = false;
				// Replaces the first merged dictionary, which must be the skin slot; for Skin
				// "Blue" the URI ends in /Themes/BlueSkin.xaml.
				Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Themes/" + SystemConfig.Skin + "Skin.xaml", UriKind.Absolute) };
				//切换AvalonDock的主题不能通过替换资源来处理AvalonDock的一些其他资源有丢失（主要是DataTemplate资源）
				if (SystemConfig.Skin == "Blue")
				{
					// AvalonDock gets its own theme object per skin; only dmProducts is switched
					// here.
					dmProducts.Theme = new AvalonDock.Themes.BlueTheme();
				}
				else if (SystemConfig.Skin == "Black")
				{
					dmProducts.Theme = new AvalonDock.Themes.MetroTheme();
				}

				// The order lists paint their own backgrounds, so each must be told to redraw
				// after the dictionary swap.
				OrderStatistic.ChangeBackground();
				MarketOrderList.ChangeBackground();
				EntrustOrderList.ChangeBackground();
				HistoryOrderList.ChangeBackground();

				if (SystemConfig.Skin == "Black")
				{
					itemSkinBlack.IsChecked = true;
				}
				else if (SystemConfig.Skin == "Blue")
				{
					itemSkinBlue.IsChecked = true;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// 切换布局
		/// </summary>
		void ToggleLayout()
		{
			// Layout 1 shows the left column (340) and the bottom row (240); layout 2 collapses
			// both to zero; layout 3 keeps only the bottom row. Other values leave the grid
			// unchanged.
			if (SystemConfig.Layout == 1)
			{
				this.rowBottom.Height = new GridLength(240);
				this.columnLeft.Width = new GridLength(340);
				blockLayout.ToolTip = "分析图表交易模式";
				dmNews.Visibility = Visibility.Visible;
				itemLayoutAnalysis.IsChecked = true;
				itemLayoutChart.IsChecked = false;
				itemLayoutChartTrade.IsChecked = false;
			}
			else if (SystemConfig.Layout == 2)
			{
				this.rowBottom.Height = new GridLength(0);
				this.columnLeft.Width = new GridLength(0);
				dmNews.Visibility = Visibility.Collapsed;
				blockLayout.ToolTip = "图表模式";
				itemLayoutAnalysis.IsChecked = false;
				itemLayoutChart.IsChecked = true;
				itemLayoutChartTrade.IsChecked = false;
			}
			else if (SystemConfig.Layout == 3)
			{
				this.rowBottom.Height = new GridLength(240);
				this.columnLeft.Width = new GridLength(0);
				dmNews.Visibility = Visibility.Collapsed;
				blockLayout.ToolTip = "图表交易模式";
				itemLayoutAnalysis.IsChecked = false;
				itemLayoutChart.IsChecked = false;
				itemLayoutChartTrade.IsChecked = true;
			}

			// The icon key is built from the number, e.g. Layout 2 gives "BrushLayout2"; the
			// lookup runs even for values outside 1 to 3.
			string res = "BrushLayout" + SystemConfig.Layout;
			blockLayout.Background = this.FindResource(res) as ImageBrush;
		}
		/// <summary>
		/// 加载默认页面
		/// </summary>
		public void LoadPages()
		{
			// Each GetSingle returns one shared document, so the same instance is later found by
			// LoadPageByName's Contains check.
			LayoutDocument pane = null;
			//产品列表
			pane = Products.Products.GetSingle();
			paneProductList.Children.Add(pane);

			//订单统计
			pane = OrderStatistic.GetSingle();
			paneNews.Children.Add(pane);

			//市价订单
			pane = MarketOrderList.GetSingle();
			paneOrderList.Children.Add(pane);
			//挂单列表
			pane = EntrustOrderList.GetSingle();
			paneOrderList.Children.Add(pane);
			//历史订单
			pane = HistoryOrderList.GetSingle();
			paneOrderList.Children.Add(pane);

			//公告
			pane = Announce.GetSingle();
			paneAnnounce.Children.Add(pane);
			//市场分析
			if (UserInfoProvider.User.EnableAnalysis == "true")
			{
				// Analysis and news panes are added only for users whose flag is exactly "true";
				// otherwise their menu items are hidden through UIElements, which
				// InitializeUIElements must have filled first.
				pane = Analysis.GetSingle();
				paneAnnounce.Children.Add(pane);
			}
			else
			{
				UIElements.ItemAnalysis.Visibility = Visibility.Collapsed;
			}
			//财经新闻
			if (UserInfoProvider.User.EnableNews == "true")
			{
				pane = News.News.GetSingle();
				paneAnnounce.Children.Add(pane);
			}
			else
			{
				UIElements.ItemNews.Visibility = Visibility.Collapsed;
			}
			//视频
			if (UserInfoProvider.User.EnableVideo != "true")
			{
				borderVideo.Visibility = Visibility.Collapsed;
			}

			//资金系统（模拟账号无资金系统）
			if (UserInfoProvider.User.AccountType != "实盘")
			{
				menuCash.Visibility = Visibility.Collapsed;
			}
			//QQ
			if (UserInfoProvider.User.EnableQQ != "true")
			{
				borderQQ.Visibility = Visibility.Collapsed;
			}
			//电话
			if (UserInfoProvider.User.EnableTel != "true")
			{
				borderTel.Visibility = Visibility.Collapsed;
			}
			//网页
			if (UserInfoProvider.User.EnableWeb != "true")
			{
				borderWeb.Visibility = Visibility.Collapsed;
			}
			//报表
			if (UserInfoProvider.User.EnableReport != "true")
			{
				menuReport.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 设定全局静态访问接口
		/// </summary>
		public void InitializeUIElements()
		{
			// Publishes the window's menu items and the chart pane through static UIElements slots
			// so that other modules can reach them.
			UIElements.ItemProductList = this.itemProductList;
			UIElements.ItemAnnounce = this.itemAnnounce;
			UIElements.ItemEmail = this.itemEmail;
			UIElements.ItemAnalysis = this.itemAnalysis;
			UIElements.ItemNews = this.itemNews;
			UIElements.ItemMarketOrder = this.itemMarketOrder;
			UIElements.ItemEnOrder = this.itemEntrustOrder;
			UIElements.ItemHistoryOrder = this.itemHistoryOrder;
			UIElements.ItemOrderStatistics = this.itemOrderStatistics;
			UIElements.StockPanel = paneKLine;
		}
		#region 菜单点击事件
		/// <summary>
		/// One handler serves the menu items; it branches on the lower-cased Tag, and tags with no
		/// matching case do nothing.
		/// </summary>
		void menu_ItemClick(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			if (item == null)
			{
				return;
			}

			string tag = item.Tag.ToString().ToLower();

			switch (tag)
			{
				//新订单
				case "order":
					CreateOrderManager.Create();
					break;
				//修改密码
				case "pwd":
					ModifyPwd();
					break;
				case "exit":
					Exit();
					break;
				case "click":
					ClickSetting click = new ClickSetting();
					click.Owner = this;
					click.ShowDialog();
					break;
				case "system":
					// The voice setting follows the menu item's current check state; the
					// EnableVoiceChanged handler then redraws the icon.
					SystemConfig.EnableVoice = item.IsChecked;
					break;
				case "market":
				case "history":
					ReportWindow report = null;
					if (tag == "market")
					{
						report = new ReportWindow(1);
					}
					else if (tag == "history")
					{
						report = new ReportWindow(2);
					}

					if (report != null)
					{
						report.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						report.Owner = this;
						report.ShowDialog();
					}
					break;
				case "cashreport":
					var cash = new CashReport();
					cash.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					cash.Owner = this;
					cash.ShowDialog();
					break;
				case "none":
				case "window":
					if (tag == "window")
					{
						SystemConfig.WindowStyle = WindowStyle.SingleBorderWindow;
					}
					else
					{
						SystemConfig.WindowStyle = WindowStyle.None;
					}
					break;
				case "1":
				case "2":
				case "3":
					// Only "1", "2" and "3" reach this case, so int.Parse always succeeds here.
					SystemConfig.Layout = int.Parse(tag);
					break;
				case "module":
					// Module items are matched by their visible header text, which must equal one
					// of the strings LoadPageByName tests.
					string header = item.Header.ToString().Trim();
					LoadPageByName(header);
					item.IsChecked = true;
					break;
				case "template":
					ChartTemplateSetting template = new ChartTemplateSetting();
					template.Owner = this;
					template.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					template.ShowDialog();
					break;
				case "cash":
					// With no cash-system address, a message is shown and no browser is started.
					if (string.IsNullOrEmpty(UserInfoProvider.User.CashUrl))
					{
						PopupManager.ShowDialog("获取资金系统地址失败！", PopupStyle.Success);
					}
					else
					{
						try
						{
							// Internet Explorer is tried first; if that throws, the URL is handed
							// to the shell's default handler, and if that fails too the address is
							// shown so it can be opened by hand.
							System.Diagnostics.Process.Start("iexplore.exe", UserInfoProvider.User.CashUrl);
						}
						catch
						{
							try
							{
								System.Diagnostics.Process.Start(UserInfoProvider.User.CashUrl);
							}
							catch
							{
								MessageBox.Show("您系统中的浏览器有问题，启动失败，请手动打开浏览器，输入：" + UserInfoProvider.User.CashUrl + ",进入出入金系统！");
							}
						}
					}

					break;
				case "black":
				case "blue":
					// Only the chosen item is checked here; ToggleSkin, run through SkinChanged,
					// clears the other one.
					item.IsChecked = true;
					if (tag == "black")
					{
						SystemConfig.Skin = "Black";
					}
					else if (tag == "blue")
					{
						SystemConfig.Skin = "Blue";
					}
					break;
			}
		}

		/// <summary>
		/// Opens a module by its header: if its singleton document is already in the target pane it
		/// is just activated, otherwise it is added and then activated. An unknown header does
		/// nothing.
		/// </summary>
		void LoadPageByName(string header)
		{
			LayoutDocument pane = null;
			if (header == "产品列表")
			{
				pane = Products.Products.GetSingle();
				// The Contains check stops a document that is already open from being added a
				// second time.
				if (paneProductList.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneProductList.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "持仓总计")
			{
				pane = OrderStatistic.GetSingle();
				if (this.paneNews.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneNews.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "在手订单")
			{
				pane = MarketOrderList.GetSingle();
				if (this.paneOrderList.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneOrderList.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "委托订单")
			{
				pane = EntrustOrderList.GetSingle();
				if (this.paneOrderList.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneOrderList.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "历史订单")
			{
				pane = HistoryOrderList.GetSingle();
				if (this.paneOrderList.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneOrderList.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "系统公告")
			{
				pane = Announce.GetSingle();
				if (this.paneAnnounce.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneAnnounce.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "市场分析")
			{
				pane = Analysis.GetSingle();
				if (this.paneAnnounce.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneAnnounce.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "财经新闻")
			{
				pane = News.News.GetSingle();
				if (this.paneAnnounce.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneAnnounce.Children.Add(pane);
				pane.IsActive = true;
			}
			else if (header == "系统邮件")
			{
				pane = Email.GetSingle();
				if (this.paneAnnounce.Children.Contains(pane))
				{
					pane.IsActive = true;
					return;
				}

				paneAnnounce.Children.Add(pane);
				pane.IsActive = true;
			}

		}

		//切换窗口状态
		void ToggleWindowState()
		{
			// Window mode restores a normal bordered window; any other style removes the border
			// and maximizes.
			if (SystemConfig.WindowStyle == WindowStyle.SingleBorderWindow)
			{
				this.WindowStyle = WindowStyle.SingleBorderWindow;
				this.WindowState = WindowState.Normal;
				// The key is built after WindowState is set, so it reads "BrushWindowNormal" or
				// "BrushWindowMaximized".
				string res = "BrushWindow" + this.WindowState;
				blockWindow.Background = this.FindResource(res) as ImageBrush;
				blockWindow.ToolTip = "窗口模式";
				itemFullScreen.IsChecked = false;
				itemWindowMode.IsChecked = true;
			}
			else
			{
				this.WindowStyle = WindowStyle.None;
				this.WindowState = WindowState.Maximized;
				string res = "BrushWindow" + this.WindowState;
				blockWindow.Background = this.FindResource(res) as ImageBrush;
				blockWindow.ToolTip = "全屏模式";
				itemFullScreen.IsChecked = true;
				itemWindowMode.IsChecked = false;
			}
		}

		//切换闪电交易
		void ToggleClick()
		{
			//所有子项均改为false
			foreach (var item in itemThunder.Items)
			{
				(item as MenuItem).IsChecked = false;
			}

			// The icon key comes from the count, e.g. ClickCount 1 gives "BrushClick1".
			string res = "BrushClick" + SystemConfig.ClickCount;
			blockTrade.Background = this.FindResource(res) as ImageBrush;

			// Counts other than 0, 1 and 2 leave every flash-trade item unchecked and keep the old
			// tooltip.
			if (SystemConfig.ClickCount == 0)
			{
				this.itemDisableClick.IsChecked = true;
				blockTrade.ToolTip = "禁止闪电交易";
			}
			else if (SystemConfig.ClickCount == 1)
			{
				this.itemSingleClick.IsChecked = true;
				blockTrade.ToolTip = "单击闪电交易";
			}
			else if (SystemConfig.ClickCount == 2)
			{
				this.itemDoubleClick.IsChecked = true;
				blockTrade.ToolTip = "双击闪电交易";
			}
		}

		//切换声音
		void ToggleVoice()
		{
			itemVoice.IsChecked = SystemConfig.EnableVoice;
			// bool.ToString yields "True" or "False", so the keys are "BrushVoiceTrue" and
			// "BrushVoiceFalse".
			string res = "BrushVoice" + SystemConfig.EnableVoice.ToString();
			blockVoice.Background = this.FindResource(res) as ImageBrush;

			if (SystemConfig.EnableVoice)
			{
				blockVoice.ToolTip = "开启语音";
			}
			else
			{
				blockVoice.ToolTip = "关闭语音";
			}
		}
		#endregion

		#region 菜单栏标签事件处理
		/// <summary>
		/// 系统菜单的弹出类型
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handles the toolbar blocks; each block's Tag picks the action and is compared
			// case-sensitively.
			FrameworkElement block = (sender as FrameworkElement);
			string tag = block.Tag.ToString();

			switch (tag)
			{
				case "productlist":
					if (popProducts == null)
					{
						popProducts = this.gridMenu.FindResource("popProductList") as Popup;
					}
					if (popProducts != null)
					{
						var panel = ((popProducts.Child as Border).Child as ListBox);
						// The product list is filled only while it is empty, so later openings
						// reuse the items built the first time.
						if (panel != null && panel.Items.Count == 0)
						{
							LoadProducts(panel);
						}
						popProducts.PlacementTarget = sender as UIElement;
						popProducts.IsOpen = true;
						popProducts.VerticalOffset = 8;
						popProducts.HorizontalOffset = -35;
						popProducts.Placement = PlacementMode.Bottom;
					}

					break;
				case "clickcount":
					ClickSetting click = new ClickSetting();
					click.Owner = this;
					click.ShowDialog();

					break;
				case "voice":
					SystemConfig.EnableVoice = !SystemConfig.EnableVoice;
					break;
				case "timer":
					if (popLock == null)
					{
						popLock = this.gridMenu.FindResource("popLock") as Popup;
					}
					// popLock is used without a null check; a failed lookup or a resource of the
					// wrong type leaves it null.
					popLock.PlacementTarget = sender as UIElement;
					popLock.IsOpen = true;
					popLock.VerticalOffset = 8;
					popLock.HorizontalOffset = -35;
					popLock.Placement = PlacementMode.Bottom;

					break;
				case "layout":
					// Cycles 1 to 2 to 3 to 1. Out-of-range values are clamped first: 0 becomes 1
					// and then 2, and 5 becomes 3 and then 1.
					int layout = SystemConfig.Layout;
					if (SystemConfig.Layout < 1)
					{
						layout = 1;
					}
					if (SystemConfig.Layout > 3)
					{
						layout = 3;
					}
					// For layout 3, ++ gives 4, 4 % 4 is 0, and the zero check below turns it into
					// 1.
					layout = (++layout) % 4;
					if (layout == 0)
					{
						layout = 1;
					}

					SystemConfig.Layout = layout;
					break;
				case "newchart":
					break;
				case "video":
					var video = Video.GetSingle();
					video.Show();
					break;
				case "neworder":
					CreateOrderManager.Create();
					break;
				case "dock":
					Dock();
					break;
				case "window":
					// Toggles between bordered and borderless; ToggleWindowState, run through
					// WindowStyleChanged, applies the change.
					SystemConfig.WindowStyle = (SystemConfig.WindowStyle == WindowStyle.SingleBorderWindow) ? WindowStyle.None : WindowStyle.SingleBorderWindow;
					break;
				case "qq":
					try
					{
						if (UserInfoProvider.User.QQType == "1")
						{
							System.Diagnostics.Process.Start("tencent://message/?Menu=yes&uin=" + UserInfoProvider.User.QQNum + "&Service=58&SigT=SIGT_PLACEHOLDER&SigU=SIGU_PLACEHOLDER");
						}
						else
						{
							System.Diagnostics.Process.Start("tencent://message/?Menu=yes&uin=" + UserInfoProvider.User.QQNum);
						}
					}
					catch
					{
					}
					break;
				case "tel":
					PopupManager.ShowDialog("请拨打热线电话：" + UserInfoProvider.User.Telephone, PopupStyle.Success, "提示");
					break;
				case "web":
					try
					{
						if (!string.IsNullOrEmpty(UserInfoProvider.User.WebSite))
						{
							System.Diagnostics.Process.Start(UserInfoProvider.User.WebSite);
						}
					}
					catch
					{
					}
					break;
				case "close":
					Close();
					break;
			}
		}
		/// <summary>
		/// 将所有布局改为文档布局
		/// </summary>
		void Dock()
		{
			// Documents from the floating windows of all five dock managers are gathered before
			// any is docked, so the collections being walked are not changed while they are
			// enumerated.
			List<LayoutDocument> docs = new List<LayoutDocument>();
			foreach (ILayoutControl layout in this.dmProducts.FloatingWindows)
			{
				LayoutDocumentFloatingWindow window = layout.Model as LayoutDocumentFloatingWindow;
				if (window != null)
				{
					foreach (ILayoutElement ele in window.Children)
					{
						LayoutDocument doc = (LayoutDocument)ele;
						docs.Add(doc);
					}
				}
			}
			foreach (ILayoutControl layout in this.dmNews.FloatingWindows)
			{
				LayoutDocumentFloatingWindow window = layout.Model as LayoutDocumentFloatingWindow;
				if (window != null)
				{
					foreach (ILayoutElement ele in window.Children)
					{
						LayoutDocument doc = (LayoutDocument)ele;
						docs.Add(doc);
					}
				}
			}
			foreach (ILayoutControl layout in this.dmAnnounce.FloatingWindows)
			{
				LayoutDocumentFloatingWindow window = layout.Model as LayoutDocumentFloatingWindow;
				if (window != null)
				{
					foreach (ILayoutElement ele in window.Children)
					{
						LayoutDocument doc = (LayoutDocument)ele;
						docs.Add(doc);
					}
				}
			}
			foreach (ILayoutControl layout in this.dmCharts.FloatingWindows)
			{
				LayoutDocumentFloatingWindow window = layout.Model as LayoutDocumentFloatingWindow;
				if (window != null)
				{
					foreach (ILayoutElement ele in window.Children)
					{
						LayoutDocument doc = (LayoutDocument)ele;
						docs.Add(doc);
					}
				}
			}
			foreach (ILayoutControl layout in this.dmOrders.FloatingWindows)
			{
				LayoutDocumentFloatingWindow window = layout.Model as LayoutDocumentFloatingWindow;
				if (window != null)
				{
					foreach (ILayoutElement ele in window.Children)
					{
						LayoutDocument doc = (LayoutDocument)ele;
						docs.Add(doc);
					}
				}
			}

			// DockAsDocument moves each collected document back into a document pane.
			foreach (LayoutDocument doc in docs)
			{
				doc.DockAsDocument();
			}
		}

		/// <summary>
		/// 加载产品列表
		/// </summary>
		/// <param name="panel"></param>
		void LoadProducts(ListBox panel)
		{
			// Builds one menu item per product, with the ProductInfo stored in Tag for the
			// double-click handler.
			foreach (var item in ProductInfoProvider.ProductList)
			{
				MenuItem mi = new MenuItem();
				mi.Header = item.ProductName;
				mi.Tag = item;
				// A double-click adds the product's chart through StockPage and closes the product
				// popup; errors are ignored.
				mi.MouseDoubleClick += (sender, e) =>
				{
					try
					{
						MenuItem menuItem = sender as MenuItem;
						if (item != null)
						{
							StockPage.AddStock(menuItem.Tag as ProductInfo);
							popProducts.IsOpen = false;
						}
					}
					catch
					{
					}
				};
				panel.Items.Add(mi);
			}
		}

		/// <summary>
		/// 系统锁
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void interval_Click(object sender, RoutedEventArgs e)
		{
			// A Tag that is not a number gives -1, the value ToggleTimeOut shows with the
			// warning-off icon.
			long interval = -1;
			if (!long.TryParse((sender as MenuItem).Tag.ToString(), out interval))
			{
				interval = -1;
			}
			SystemLock.TimeOut = interval;
			ToggleTimeOut();
			// popLock is already set here, because these items live inside the popLock popup, which
			// the "timer" case loads before showing.
			popLock.IsOpen = false;
		}

		/// <summary>
		/// Syncs the lock popup with SystemLock.TimeOut by string comparison: a Tag of "-1" matches
		/// TimeOut -1. The tooltip is changed only when some item matches.
		/// </summary>
		void ToggleTimeOut()
		{
			if (popLock == null)
			{
				popLock = this.gridMenu.FindResource("popLock") as Popup;
			}
			// Expects the popup to hold a Border around a ListBox of MenuItems; any other
			// structure throws here.
			foreach (var item in ((popLock.Child as Border).Child as ListBox).Items)
			{
				(item as MenuItem).IsChecked = false;
				if ((item as MenuItem).Tag.ToString() == SystemLock.TimeOut.ToString())
				{
					(item as MenuItem).IsChecked = true;
					blockTimer.ToolTip = "系统锁定：" + (item as MenuItem).Header;
				}
			}
			// -1 stands for no lock and shows "BrushWarnFalse"; any other timeout shows
			// "BrushWarnTrue".
			string res = "";
			if (SystemLock.TimeOut == -1)
			{
				res = "BrushWarnFalse";
			}
			else
			{
				res = "BrushWarnTrue";
			}
			blockTimer.Background = this.FindResource(res) as ImageBrush;
		}
		private void blockInfo_MouseLeave(object sender, MouseEventArgs e)
		{
		}

		private void blockInfo_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// A popup closes as soon as the mouse leaves it.
		/// </summary>
		private void Popup_MouseLeave(object sender, MouseEventArgs e)
		{
			(sender as Popup).IsOpen = false;
		}
		#endregion
		/// <summary>
		/// Saves preferences and sends the Query1002 request before the window closes; unless an
		/// exit is forced, the user is asked to confirm first.
		/// </summary>
		void Window_Closing(object sender, CancelEventArgs e)
		{
			// A forced exit skips the confirmation but still saves and notifies the server.
			if (SystemConfig.ForceToExit)
			{
				SaveSystemPreference();
				HttpHelper.DownloadStringAsync("User", "Query1002", new { UserInfoProvider.User.ID, SystemConfig.PlatformName });
				return;
			}
			// The dialog returns a nullable bool; only true lets the close go ahead.
			bool? confirm = ConfirmDialog.Show("确定要退出系统吗？", "提示");
			if (confirm == true)
			{
				SaveSystemPreference();
				HttpHelper.DownloadStringAsync("User", "Query1002", new { UserInfoProvider.User.ID, SystemConfig.PlatformName });
				return;
			}

			// A false or null answer cancels the close, so the window stays open.
			e.Cancel = true;
		}

		//保存系统配置
		void SaveSystemPreference()
		{
			// Counts rows to choose between insert and update, so the table ends up with at least
			// one preferences row.
			string sql = "select count(*) from sysprefs;";
			int result = Converter.ToInt(SQLiteHelper.ExecuteScalar(sql, null), 0);
			// With no row yet, one row holding the current lock timeout, click count, voice flag
			// (stored as 1 or 0), layout and skin is inserted.
			if (result == 0)
			{
				sql = "insert into sysprefs(SleepInterval,ClickCount,EnableVoice,Layout,Skin) "
					+ "values(@SleepInterval,@ClickCount,@EnableVoice,@Layout,@Skin);";

				SQLiteHelper.ExecuteNonQuery(sql, new SQLiteParameter("@SleepInterval", SystemLock.TimeOut),
										new SQLiteParameter("@ClickCount", SystemConfig.ClickCount),
										new SQLiteParameter("@EnableVoice", SystemConfig.EnableVoice ? 1 : 0),
										new SQLiteParameter("@Layout", SystemConfig.Layout),
										new SQLiteParameter("@Skin", SystemConfig.Skin));
			}
			else
			{
				// The update has no WHERE clause, so it writes the same values into every row of
				// sysprefs.
				sql = "update sysprefs set SleepInterval=@SleepInterval,ClickCount=@ClickCount,EnableVoice=@EnableVoice,Layout=@Layout,Skin=@Skin";
				SQLiteHelper.ExecuteNonQuery(sql, new SQLiteParameter("@SleepInterval", SystemLock.TimeOut),
								new SQLiteParameter("@ClickCount", SystemConfig.ClickCount),
								new SQLiteParameter("@EnableVoice", SystemConfig.EnableVoice ? 1 : 0),
								new SQLiteParameter("@Layout", SystemConfig.Layout),
								new SQLiteParameter("@Skin", SystemConfig.Skin));
			}
		}

		/// <summary>
		/// 修改密码
		/// </summary>
		void ModifyPwd()
		{
			// The password dialog is modal and centered on this window.
			SetPwd window = new SetPwd();
			window.Owner = this;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.ShowDialog();
		}

		/// <summary>
		/// 退出系统
		/// </summary>
		void Exit()
		{
			this.Close();
		}

	}
}
