/*
 * Shows one entrust order in a fixed-size dialog and lets the user delete it by calling the order
 * service's Query5904 endpoint with the order ID and platform name. The submit handler checks the
 * user's trade permission and the order's sell flag first. It disables the submit border while the
 * request runs, and reports the outcome in a popup.
 */
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using K8S.Base;

namespace K8S.Orders
{
    public partial class EntrustOrderDetail : BaseForm
    {
        /// <summary>
        /// Leaves DataContext unset, so a submit click finds no order and does nothing.
        /// </summary>
        public EntrustOrderDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The passed order becomes the DataContext, which the submit handler reads back.
        /// </summary>
        public EntrustOrderDetail(EntrustOrderInfo order)
        {
            InitializeComponent();
            this.CanResize = false;
            this.DataContext = order;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is compared with the exact string "true", so null or any other text ignores
            // the click without a message.
            if (UserInfoProvider.User.AllowTrade != "true")
            {
                return;
            }

            var order = this.DataContext as EntrustOrderInfo;
            if (order != null)
            {
                // Deletion proceeds only when IsSell is exactly "true"; other orders are left as
                // they are without notice.
                if (order.IsSell != "true")
                {
                    return;
                }
                // Blocks repeat clicks while the request is pending; every failure branch below
                // re-enables it, and success closes the window instead.
                this.borderSubmit.IsEnabled = false;
                HttpHelper.DownloadStringAsync("Order", "Query5904", new { DelID = order.OrderID, Platform = SystemConfig.PlatformName }, (s, ev) =>
                {
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                        this.borderSubmit.IsEnabled = true;
                        return;
                    }
                    var content = Encoding.UTF8.GetString(ev.Result);
                    if (string.IsNullOrEmpty(content))
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                        this.borderSubmit.IsEnabled = true;
                        return;
                    }
                    JsonResult jResult = JsonHelper.DeserializeResult(content, InterfaceType.API);
                    // A null parse result gets the same generic failure message as a transport
                    // error.
                    if (jResult != null)
                    {
                        if (jResult.Success == "true")
                        {
                            PopupManager.ShowDialog("订单删除成功！", PopupStyle.Success, "成功");
                            this.Close();
                        }
                        else
                        {
                            PopupManager.ShowDialog(jResult.Message, PopupStyle.Warning, "警告");
                            this.borderSubmit.IsEnabled = true;
                        }
                    }
                    else
                    {
                        PopupManager.ShowDialog("出现错误，订单删除失败！", PopupStyle.Warning, "警告");
                        this.borderSubmit.IsEnabled = true;
                    }
                });
            }
        }
    }
}
