/*
 * Fetches one product's trading parameters from the server and shows them in a fixed-size form
 * bound through DataContext. The two-argument constructor builds the form and then starts the
 * request by product id. The response callback turns the JSON content into display strings and
 * assigns them as an anonymous object, and clicking the close text closes the form.
 */
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using System.Text;
namespace K8S.Orders
{
    /// <summary>
    /// 产品详情
    /// </summary>
    public partial class ProductDetail : BaseForm
    {
        /// <summary>
        /// 正常需要形参构造器
        /// </summary>
        public ProductDetail()
        {
            InitializeComponent();
            CanResize = false;
        }

        public ProductDetail(string productid, string productName)
            : this()
        {
            GetProductDetail(productid);
        }

        /// <summary>
        /// 获取产品详情
        /// </summary>
        private void GetProductDetail(string productid)
        {
            // Asynchronous, so the form stays unfilled until the callback sets DataContext; it
            // stays that way if the request fails or Success is not "true".
            HttpHelper.DownloadStringAsync("Product", "Query4902", new { productid = productid, platformName = SystemConfig.PlatformName }, (sender, e) =>
            {
                if (HttpHelper.ExceptionOccur(e))
                {
                    PopupManager.ShowDialog("获取产品信息失败！", PopupStyle.Warning, "警告！");
                    return;
                }
                string resultJson = Encoding.UTF8.GetString(e.Result);
                JsonResult result = JsonHelper.DeserializeResult(resultJson);
                try
                {
                    if (result != null && result.Success == "true")
                    {
                        var jResult = result.Content;
                        if (jResult == null)
                        {
                            PopupManager.ShowDialog("获取产品信息失败！", PopupStyle.Warning, "提示");
                            return;
                        }
                        // Concatenating with "" turns null values into empty text. Each fee field
                        // depends on InterestType: "1" shows a value such as 5 as "5元/单位重量", and
                        // any other type shows "5% * 订单市价". The open-trade text is positive only
                        // when the user's AllowTrade is "true" and IsAllowOpenTrade is "1".
                        var detail = new
                        {
                            txtProductName = jResult["ProductName"] + "",
                            txtProductCode = jResult["ProductCode"] + "",
                            txtContract = jResult["Contract"] + "",
                            txtEntrustSize = jResult["EntrustSize"] + "",
                            txtFixedly = jResult["Fixedly"] + "",
                            txtInterestSellFee = jResult["InterestType"] + "" == "1" ? jResult["InterestSellFee"] + "元/单位重量" : jResult["InterestSellFee"] + "% * 订单市价",
                            txtInterestBuyFee = jResult["InterestType"] + "" == "1" ? jResult["InterestBuyFee"] + "元/单位重量" : jResult["InterestBuyFee"] + "% * 订单市价",
                            txtLossSize = jResult["LossSize"] + "",
                            txtProfitSize = jResult["ProfitSize"] + "",
                            txtOccupys = jResult["InterestType"] + "" == "1" ? jResult["Occupys"] + "元/单位重量" : jResult["Occupys"] + "% * 订单市价",
                            txtProcessOpenFee = jResult["InterestType"] + "" == "1" ? jResult["ProcessOpenFee"] + "元/单位重量" : jResult["ProcessOpenFee"] + "% * 订单市价",
                            txtProcessCloseFee = jResult["InterestType"] + "" == "1" ? jResult["ProcessCloseFee"] + "元/单位重量" : jResult["ProcessCloseFee"] + "% * 订单市价",
                            txtAllowTrade = UserInfoProvider.User.AllowTrade == "true" && jResult["IsAllowOpenTrade"] + "" == "1" ? "当前允许开仓" : "当前不可开仓",
                            txtAllowForeColor = UserInfoProvider.User.AllowTrade == "true" && jResult["IsAllowOpenTrade"] + "" == "1" ? "#01FA9A" : "#FF450C"
                        };

                        if (detail != null)
                        {
                            this.DataContext = detail;
                        }
                    }
                }
                catch
                {
                    // Any exception while reading the content ends in the same failure popup.
                    PopupManager.ShowDialog("获取产品信息失败！", PopupStyle.Warning, "提示");
                }
            });
        }


        /// <summary>
        /// Clicking this text closes the dialog.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
