/*
 * Shows the current user's closed orders as a dockable document tab with a grid, a toolbar and
 * detail pop-ups. GetSingle creates one shared instance the first time it is called, and that
 * constructor starts the first load. GetHistoryOrders sends a query and, in its callback, turns
 * each returned item into a HistoryOrderInfo row coloured for the current skin; each exit path of
 * the callback re-enables the refresh border borderRef. The mouse-over handlers and
 * ChangeBackground only rewrite each row's background brush, and toolbar clicks are routed by the
 * clicked Border's Tag string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AvalonDock.Layout;
using System.Windows.Input;
using System.IO;
using Newtonsoft.Json.Linq;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using static K8S.Model.UIElements;

namespace K8S.Orders
{
    /// <summary>
    /// 历史订单
    /// </summary>
    public partial class HistoryOrderList : LayoutDocument
    {
        /// <summary>
        /// 定义实例
        /// </summary>
        private static HistoryOrderList page;

        //为datagrid记录的黑白皮肤颜色
        private SolidColorBrush DataGridRowMouseOutBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255,59,59,59));//移出行时行的背景色
        private SolidColorBrush DataGridRowMouseEnterBg_BlackSkin = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));//在行上时行背景色
        private SolidColorBrush DataGridRowMouseOutBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 29, 47, 97));//蓝色皮肤的border背景色
        private SolidColorBrush DataGridRowMouseEnterBg_BlueSkin = new SolidColorBrush(Color.FromArgb(255, 44, 72, 149));//蓝色皮肤的border进入时背景色
        /// <summary>
        /// 构造方法
        /// </summary>
        private HistoryOrderList()
        {
            // Must run first, because ItemHistoryOrder, borderBulk, borderRef and dgOrder are used
            // right after it and in the load callback.
            InitializeComponent();

            ItemHistoryOrder.IsChecked = true;//更改菜单项的选中状态
            //为layoutdocument赋值名称
            this.Title = "历史订单";

            // Gives the toolbar border the logged-in user object, so its bindings can read the
            // user's settings.
            borderBulk.DataContext = UserInfoProvider.User;//附上实体            
            //载入历史订单
            GetHistoryOrders();
        }

        #region 通用方法

        /// <summary>
        /// 获取实列
        /// </summary>
        /// <returns></returns>
        public static HistoryOrderList GetSingle()
        {
            // The first call builds the page and starts loading; later calls return the same
            // object, so its loaded rows and column setup stay between openings.
            if (page == null)
            {
                page = new HistoryOrderList();
            }

            return page;
        }

        /// <summary>
        /// 更改背景
        /// </summary>
        public static void ChangeBackground()
        {
            // Does nothing if the page was never opened, so a skin change before that point costs
            // nothing.
            if (page != null)
            {
                //变更继承颜色
                page.ChangeBrush();
            }
        }

        #endregion

        #region 内部方法

        #region 处理颜色
        /// <summary>
        /// 做皮肤转换时更改行的颜色
        /// </summary>
        internal void ChangeBrush()
        {
            // The cast only succeeds while ItemsSource holds the List that GetHistoryOrders
            // assigns; it yields null before the first load or after a load that cleared the grid.
            List<HistoryOrderInfo> listOrder = this.dgOrder.ItemsSource as List<HistoryOrderInfo>;

            //if is not null
            if (listOrder != null)
            {
                // Only "Blue" and "Black" are handled here; any other skin value leaves the row
                // brushes as they are.
                if (SystemConfig.Skin == "Blue")
                {
                    foreach (HistoryOrderInfo order in listOrder)
                    {
                        // Each row is set to its mouse-out colour, so a row that was highlighted
                        // during the skin switch loses its highlight.
                        order.DataGridRowBackground = DataGridRowMouseOutBg_BlueSkin;
                    }
                }
                else if (SystemConfig.Skin == "Black")
                {
                    foreach (HistoryOrderInfo order in listOrder)
                    {
                        order.DataGridRowBackground = DataGridRowMouseOutBg_BlackSkin;
                    }
                }
            }
        }
        #endregion
               
        #endregion

        #region 实现接口方法

        /// <summary>
        /// 强制刷新
        /// </summary>
        public static void Refresh()
        {

            // Any exception is swallowed, so outside callers can ask for a refresh without
            // guarding the call.
            if (page != null)
            {
                try
                {
                    page.GetHistoryOrders();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获取历史订单
        /// </summary>
        public void GetHistoryOrders()
        {
            // Always asks for page 1 with 50 items, so at most the first 50 history orders the
            // server returns are ever listed.
            object postdata = new
            {
                UID = UserInfoProvider.User.ID,
                PageIndex = 1,
                PageSize = 50,
                Platform = SystemConfig.PlatformName
            };

            //下载历史订单信息
            HttpHelper.DownloadStringAsync("Order", "Query5809", postdata, (s, e) =>
                {
                    // On a transport error the refresh button is re-enabled, but the grid keeps
                    // whatever rows it already showed.
                    if (HttpHelper.ExceptionOccur(e))
                    {
                        this.borderRef.IsEnabled = true;
                        return;
                    }
                    // The response bytes are decoded as UTF-8 text before being parsed as JSON.
                    string result = Encoding.UTF8.GetString(e.Result);

                    // An empty body is taken to mean no orders, so the grid is cleared.
                    if (string.IsNullOrEmpty(result))
                    {
                        this.dgOrder.ItemsSource = null;
                        this.borderRef.IsEnabled = true;
                        return;
                    }

                    try
                    {
                        //获取json对象
                        JsonResult json = JsonHelper.DeserializeResult(result, InterfaceType.API);

                        //验证是否成功
                        if (json != null && json.Success == "true")
                        {
                            JToken content = json.Content;
                            if (content != null)
                            {
                                JToken contentResult = content["Result"];

                                // Unlike the other failure paths, a missing "Result" node keeps
                                // the old rows instead of clearing the grid.
                                if (contentResult == null)
                                {
                                    this.borderRef.IsEnabled = true;
                                    return;
                                }

                                //声明历史订单list
                                List<HistoryOrderInfo> listHistoryOrder = new List<HistoryOrderInfo>();
                                HistoryOrderInfo hisOrder;

                                // 遍历成员
                                foreach (JToken jo in contentResult)
                                {
                                    hisOrder = new HistoryOrderInfo();
                                    // Adding "" turns each JSON value into text; a missing field
                                    // gives a null token, which becomes an empty string, and a
                                    // number such as 3 becomes "3".
                                    hisOrder.OrderID = jo["ID"] + "";
                                    hisOrder.OpenType = jo["OpenType"] + "";
                                    hisOrder.ProductID = jo["ProductID"] + "";
                                    hisOrder.OrderNumber = jo["OrderNum"] + "";
                                    hisOrder.OpenTime = jo["OpenTime"] + "";
                                    hisOrder.CloseTime = jo["CloseTime"] + "";
                                    hisOrder.ProductName = jo["ProductName"] + "";
                                    hisOrder.OrderCount = jo["OrderCount"] + "";
                                    hisOrder.Deal = jo["DealName"] + "";
                                    hisOrder.OpenPrice = jo["OpenPrice"] + "";
                                    hisOrder.ClosePrice = jo["ClosePrice"] + "";
                                    hisOrder.Interest = jo["Interest"] + "";
                                    hisOrder.ProfitAndLoss = jo["ProfitAndLoss"] + "";
                                    hisOrder.NetProfit = jo["NetProfit"] + "";
                                    // Some server field names differ from the model's property
                                    // names: "Points" fills Point and "ProcessFee" fills Deposit.
                                    hisOrder.Point = jo["Points"] + "";
                                    hisOrder.Deposit = jo["ProcessFee"] + "";
                                    // Any skin other than "Black" gets the blue brush here, while
                                    // ChangeBrush leaves unknown skins unchanged.
                                    hisOrder.DataGridRowBackground = (SystemConfig.Skin == "Black" ? DataGridRowMouseOutBg_BlackSkin : DataGridRowMouseOutBg_BlueSkin);

                                    listHistoryOrder.Add(hisOrder);
                                }

                                // A new list replaces the old ItemsSource, so ChangeBrush and the
                                // click handlers always search the latest load.
                                this.dgOrder.ItemsSource = listHistoryOrder;
                                this.borderRef.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                this.dgOrder.ItemsSource = null;
                                this.borderRef.IsEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            this.dgOrder.ItemsSource = null;
                            this.borderRef.IsEnabled = true;
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        // A parsing failure only re-enables refresh; rows from the previous load
                        // stay in the grid.
                        this.borderRef.IsEnabled = true;
                    }
                });
        }
        #endregion

        #region datagrid行事件
        /// <summary>
        /// DataGridRow进入事件
        /// </summary>
        private void DataGridRow_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow row = sender as DataGridRow;

                //if is not null
                if (row != null)
                {
                    //获取行对象
                    HistoryOrderInfo order = row.Item as HistoryOrderInfo;

                    //判断是否为空
                    if (order != null)
                    {
                        //入住背景色
                        this.Dispatcher.Invoke(new Action(()=>{
                            // The highlight colour is chosen at hover time from the current skin,
                            // so a row's colour follows a skin change.
                            order.DataGridRowBackground = (SystemConfig.Skin == "Black" ? DataGridRowMouseEnterBg_BlackSkin : DataGridRowMouseEnterBg_BlueSkin);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DataGridRow移出事件
        /// </summary>
        private void DataGridRow_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                DataGridRow row = sender as DataGridRow;

                //if is not null
                if (row != null)
                {
                    //获取行对象
                    HistoryOrderInfo order = row.Item as HistoryOrderInfo;

                    //判断是否为空
                    if (order != null)
                    {
                        //入住背景色
                        this.Dispatcher.Invoke(new Action(()=>{
                            // Restores the same at-rest colour that GetHistoryOrders and
                            // ChangeBrush assign.
                            order.DataGridRowBackground = (SystemConfig.Skin == "Black" ? DataGridRowMouseOutBg_BlackSkin : DataGridRowMouseOutBg_BlueSkin);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 外部点击事件

        /// <summary>
        /// 点击事件
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Tag holds either a toolbar command or an order ID; any Tag that matches no
            // command below is looked up as an order ID.
            string cmd = (sender as Border).Tag.ToString();

            #region 设置列
            if (cmd == "column")
            {
                ColumnSet column = new ColumnSet(dgOrder);
                column.ShowDialog();
                return;
            }
            #endregion
            #region 刷新
            if (cmd == "refresh")
            {
                //锁定
                borderRef.IsEnabled = false;
                GetHistoryOrders();
                return;
            }
            #endregion
            #region 开仓
            if (cmd == "order")
            {
                //打开订单列表
                CreateOrderManager.Create();
                return;
            }
            #endregion
            #region 平仓
            if (cmd == "close")
            {
                //获取用户数据
                var user = UserInfoProvider.User;

                //if 交易开关 and 快速平仓开关 is true
                if (user.AllowTrade == "true" && user.AllowBulkWare == "true")
                {
                    //获取有待平仓的数据的总数
                    int countNum = ProductInfoProvider.ProductList.Where(p => p.IsSell == "true").Count();

                    //if 总数大于0
                    if (countNum > 0)
                    {
                        //实列化
                        CloseOrders closep = CloseOrders.GetSingle();

                        closep.ShowDialog();
                    }
                }
                return;
            }
            #endregion
            #region 按行查看详细
            //得到列表有历史定单信息
            List<HistoryOrderInfo> listOrder = this.dgOrder.ItemsSource as List<HistoryOrderInfo>;

            if (listOrder != null)
            {
                // IDs are compared as strings; if several rows share one ID, only the first match
                // is opened.
                HistoryOrderInfo order = listOrder.Where(p => p.OrderID == cmd).FirstOrDefault();

                //if 获取的定单信息不为空
                if (order != null)
                {
                    // The detail window is owned by the main window and centred over it, and
                    // ShowDialog blocks until the window is closed.
                    HistoryOrderDetail ord = new HistoryOrderDetail(order)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow
                    };

                    //模态形态打开窗口
                    ord.ShowDialog();
                }
            }
            #endregion
        }

        /// <summary>
        /// 单击事件
        /// </summary>
        private void cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //大于1时为双击
            if (e.ClickCount == 2)
            {
                // Only a click count of exactly 2 opens details; the TextBlock's Tag is expected
                // to hold the row's OrderID.
                string orderid = (sender as TextBlock).Tag.ToString();

                //得到列表有历史定单信息
                List<HistoryOrderInfo> listOrder = this.dgOrder.ItemsSource as List<HistoryOrderInfo>;

                if (listOrder != null)
                {
                    HistoryOrderInfo order = listOrder.Where(p => p.OrderID == orderid).FirstOrDefault();

                    //if is not null
                    if (order != null)
                    {
                        HistoryOrderDetail hisDe = new HistoryOrderDetail(order)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = Application.Current.MainWindow
                        };

                        //模态形态打开窗口
                        hisDe.ShowDialog();

                    }
                }
            }
        }
        #endregion

        #region LayoutDocument事件
        /// <summary>
        /// Closing only unchecks the menu item; the static instance is kept, so GetSingle later
        /// returns this same page with its old rows.
        /// </summary>
        private void LayoutDocument_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //更改菜单项的选中状态
            ItemHistoryOrder.IsChecked = false;
        }
        #endregion
    }
}
