/*
 * Modal, non-resizable window that shows one order (its DataContext) and can send a close-position
 * request for it through the "Order" endpoint. While the request is pending, the submit control is
 * disabled. On success it refreshes HistoryOrderList and closes itself; on any failure it
 * re-enables the submit control and shows a warning.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using K8S.Model;
using K8S.Common;
using K8S.Model.DataModel;
using K8S.Base;
using K8S.Controls;


namespace K8S.Orders
{
    /// <summary>
    /// MarketOrderDetail.xaml 的交互逻辑
    /// </summary>
    public partial class MarketOrderDetail : BaseForm
    {
        public MarketOrderDetail()
        {
            InitializeComponent();
            base.CanResize = false;
        }

        /// <summary>
        /// The order passed in becomes the DataContext, which the "closeorder" handler reads back.
        /// </summary>
        public MarketOrderDetail(OrderInfo order)
        {
            InitializeComponent();
            base.CanResize = false;
            base.DataContext = order;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "close")
            {
                this.Close();
            }
            else if (tag == "closeorder")
            {
                OrderInfo order = this.DataContext as OrderInfo;
                if (order == null)
                {
                    return;
                }

                // Nothing is sent unless the order's IsSell flag and the user's AllowTrade flag
                // are both the string "true"; otherwise the click is silently ignored.
                if (order.IsSell != "true")
                {
                    return;
                }
                if (UserInfoProvider.User.AllowTrade != "true")
                {
                    return;
                }

                // Disabled until the response arrives, which prevents a second submission of the
                // same order.
                txtSubmit.IsEnabled = false;

                // Sends the order's current price, last quote time and OrderID, with closeType
                // fixed at 1.
                HttpHelper.DownloadStringAsync(
                    "Order",
                    "Query5705", 
                    new {
                    curPrice=order.NowPrice,
                    queryTime=order.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    ticketNumber=order.OrderID,
                    closeType = 1,
                    platform = SystemConfig.PlatformName
                    },
                    (s, ev) =>
                {
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                        txtSubmit.IsEnabled = true;
                        return;
                    }

                    string result = Encoding.UTF8.GetString(ev.Result);
                    if (String.IsNullOrEmpty(result))
                    {
                        PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                        txtSubmit.IsEnabled = true;
                        return;
                    }
                    JsonResult jsonResult = JsonHelper.DeserializeResult(result, InterfaceType.API);
                    if (jsonResult != null)
                    {
                        if (jsonResult.Success == "true")
                        {
                            PopupManager.ShowDialog("平仓成功！", PopupStyle.Success, "成功");
                            // The history list is refreshed before this window closes.
                            HistoryOrderList.Refresh();
                            txtSubmit.IsEnabled = true;
                            this.Close();
                        }
                        else
                        {
                            txtSubmit.IsEnabled = true;
                            PopupManager.ShowDialog(jsonResult.Message, PopupStyle.Warning, "警告");
                        }
                    }
                    else
                    {
                        txtSubmit.IsEnabled = true;
                        PopupManager.ShowDialog("出现错误，平仓失败！", PopupStyle.Warning, "警告");
                    }
                });
            }
        }
    }
}
