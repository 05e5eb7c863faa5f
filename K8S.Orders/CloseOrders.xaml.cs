/*
 * Shows a dialog listing the sell-flagged orders from the market order provider. The user can tick
 * orders one at a time, tick them all, or invert the ticks, then submit the ticked ones in one
 * asynchronous request to close them. GetSingle hands out a single instance, and closing forgets
 * it and clears every tick on the shared order objects. The confirm path builds a
 * semicolon-separated payload and disables the button area while the request runs. Each failure
 * branch re-enables the buttons, while success reports the closed count, refreshes the history
 * list when that count is positive, and closes the dialog.
 */
namespace K8S.Orders {
    using K8S.Base;
    using K8S.Common;
    using K8S.Controls;
    using K8S.Model;
    using K8S.Model.DataModel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class CloseOrders : BaseForm {
        /// <summary>
        /// Holds the one open instance; GetSingle fills it and BaseForm_Closing resets it to null
        /// so the next call builds a fresh window.
        /// </summary>
        private static CloseOrders page = null;
        /// <summary>
        /// Row background brushes: the MouseOut pair restores the normal row colour and the
        /// MouseEnter pair highlights it, with one pair per skin.
        /// </summary>
        private SolidColorBrush DataGridRowMouseOutBg_BlackSkin = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x3b, 0x3b, 0x3b));
        private SolidColorBrush DataGridRowMouseEnterBg_BlackSkin = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 90, 90, 90));
        private SolidColorBrush DataGridRowMouseOutBg_BlueSkin = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x1d, 0x2f, 0x61));
        private SolidColorBrush DataGridRowMouseEnterBg_BlueSkin = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x2c, 0x48, 0x95));
        /// <summary>
        /// Deferred LINQ query over the provider's list, so each enumeration and each count
        /// re-reads the provider's current contents rather than a snapshot.
        /// </summary>
        private IEnumerable<OrderInfo> orderList;

        private CloseOrders() {
            this.InitializeComponent();
            base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            base.Owner = Application.Current.MainWindow;
            // Only orders whose IsSell text equals "true" are listed; the comparison is on the
            // string, so any other casing is excluded.
            this.orderList = from p in MarketOrderInfoProvider.OrderList
                where p.IsSell == "true"
                select p;
            this.dgOrder.ItemsSource = this.orderList;
        }

        private void BaseForm_Closing(object sender, CancelEventArgs e) {
            try {
                // The OrderInfo objects come from the provider's list, so without this reset the
                // ticks would carry over into the next opening of this dialog.
                foreach(OrderInfo info in this.orderList) {
                    info.IsChecked = false;
                }
                page = null;
            } catch {
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Each button border carries a tag string that picks the action; a tag matching none
            // of the four does nothing.
            string tag = (sender as Border).Tag.ToString();
            if(tag == "全选") {
                foreach(OrderInfo order in this.orderList) {
                    order.IsChecked = true;
                }
                // The count is recomputed by filtering the query rather than assumed equal to the
                // list size.
                this.txtCount.Text = this.orderList.Where<OrderInfo>(p => p.IsChecked).Count<OrderInfo>().ToString();
            } else if(tag == "反选") {
                foreach(OrderInfo order in this.orderList) {
                    // Flips each tick, so with three orders of which one is ticked, the count
                    // shown afterwards is two.
                    order.IsChecked = !order.IsChecked;
                }
                this.txtCount.Text = this.orderList.Where<OrderInfo>(p => p.IsChecked).Count<OrderInfo>().ToString();
            } else if(tag == "取消") {
                base.Close();
            } else if(tag == "确定") {
                StringBuilder builder = new StringBuilder();
                foreach(OrderInfo order in this.orderList) {
                    if(order.IsChecked) {
                        // Each ticked order adds one ID|price|time segment ending in a semicolon,
                        // so two ticked orders give two segments and a trailing semicolon.
                        builder.AppendFormat("{0}|{1}|{2};", order.OrderID, order.NowPrice, order.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
                string parameter = builder.ToString();
                // An empty builder means nothing was ticked, so a warning is shown and no request
                // is sent.
                if(builder.Length == 0) {
                    PopupManager.ShowDialog("请选择订单！", PopupStyle.Warning, "提示！");
                } else {
                    bool? confirmed = ConfirmDialog.Show("确定要执行吗？", "提示");
                    if(confirmed == true) {
                        // Disabling the buttons blocks a second submission while the request is
                        // pending; every failure branch below re-enables them.
                        this.borderSub.IsEnabled = false;
                        HttpHelper.DownloadStringAsync("Order", "Query5708", new { orders = parameter, platformName = SystemConfig.PlatformName }, delegate (object s, UploadDataCompletedEventArgs ev) {
                            if(HttpHelper.ExceptionOccur(ev)) {
                                PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                                this.borderSub.IsEnabled = true;
                            } else {
                                string jsonResult = Encoding.UTF8.GetString(ev.Result);
                                if(string.IsNullOrEmpty(jsonResult)) {
                                    PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                                    this.borderSub.IsEnabled = true;
                                } else {
                                    JsonResult result = JsonHelper.DeserializeResult(jsonResult, InterfaceType.API);
                                    if(result != null) {
                                        if(result.Success == "true") {
                                            PopupManager.ShowDialog("成功平仓" + result.Content["Count"] + "笔", PopupStyle.Success, "成功");
                                            // A missing or non-numeric count converts to 0, in
                                            // which case the history list is not refreshed but the
                                            // dialog still closes.
                                            int closedCount = Converter.ToInt(result.Content["Count"] + "", 0);
                                            if(closedCount > 0) {
                                                HistoryOrderList.Refresh();
                                            }
                                            base.Close();
                                        } else {
                                            PopupManager.ShowDialog(result.Message, PopupStyle.Warning, "警告");
                                            this.borderSub.IsEnabled = true;
                                        }
                                    } else {
                                        PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                                        this.borderSub.IsEnabled = true;
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            OrderInfo info;
            CheckBox box = sender as CheckBox;
            string tag = box.Tag.ToString();
            // The checkbox tag holds the order ID; the first order with that ID takes the box's
            // state, and a null state counts as unticked.
            if((info = this.orderList.Where<OrderInfo>(p => p.OrderID == tag).FirstOrDefault<OrderInfo>()) != null) {
                info.IsChecked = box.IsChecked == true;
                this.txtCount.Text = this.orderList.Where<OrderInfo>(p => p.IsChecked).Count<OrderInfo>().ToString();
            }
        }

        private void DataGridRow_MouseEnter(object sender, MouseEventArgs e) {
            try {
                OrderInfo order;
                DataGridRow row = sender as DataGridRow;
                if(row != null && ((order = row.Item as OrderInfo) != null)) {
                    // The skin setting is read at hover time, so a skin change applies from the
                    // next hover; "Black" selects the dark pair and any other value the blue pair.
                    base.Dispatcher.Invoke(new Action(delegate {
                        order.DataGridRowBackground1 = (SystemConfig.Skin == "Black") ? DataGridRowMouseEnterBg_BlackSkin : DataGridRowMouseEnterBg_BlueSkin;
                    }), new object[0]);
                }
            } catch(Exception) {
            }
        }

        private void DataGridRow_MouseLeave(object sender, MouseEventArgs e) {
            try {
                OrderInfo order;
                DataGridRow row = sender as DataGridRow;
                if(row != null && ((order = row.Item as OrderInfo) != null)) {
                    base.Dispatcher.Invoke(new Action(delegate {
                        // Restores the resting colour for the current skin; any exception in
                        // either hover handler is swallowed.
                        order.DataGridRowBackground1 = (SystemConfig.Skin == "Black") ? DataGridRowMouseOutBg_BlackSkin : DataGridRowMouseOutBg_BlueSkin;
                    }), new object[0]);
                }
            } catch(Exception) {
            }
        }

        private void dgOrder_BeginningEdit(object sender, DataGridBeginningEditEventArgs e) {
            // Cancelling every edit keeps the grid read-only, so ticks change only through
            // CheckBox_Click and the tag buttons.
            e.Cancel = true;
        }

        /// <summary>
        /// Returns the stored window while one exists and constructs a new one only when the field
        /// is null.
        /// </summary>
        public static CloseOrders GetSingle() {
            if(page == null) {
                page = new CloseOrders();
            }
            return page;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached.
        /// </summary>
        public void notifyPropertyChanged(string propertyName) {
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Closes the dialog without sending anything, the same as the cancel tag on the button
            // borders.
            base.Close();
        }
    }
}
