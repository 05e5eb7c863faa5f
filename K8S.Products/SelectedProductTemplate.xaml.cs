/*
 * Code-behind for a WPF card showing one selected product, with a volume spinner and clickable
 * elements for details, order entry, charting, collapsing and quick trading. The constructor sets
 * up the volume spinner from the current user's scale and minimum volume. Each value change or key
 * release in the spinner runs TestNumber against the user's range and stores the result in
 * isValidInput. That flag then gates the click-count ("flash") trade path in
 * Border_MouseLeftButtonDown. In that path the order is posted asynchronously and the reply is
 * shown in a popup.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using K8S.Common;
using K8S.Model;
using K8S.Model.DataModel;
using K8S.Orders;
using K8S.Controls;

namespace K8S.Products
{
    /// <summary>
    /// SelectedProductTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class SelectedProductTemplate : UserControl
    {
        /// <summary>
        /// Holds the last number TestNumber parsed; it is overwritten on every successful parse.
        /// </summary>
        private float val;
        /// <summary>
        /// User snapshot taken at construction; the validation handlers read Scale, MinVolume and
        /// MaxVolume from it.
        /// </summary>
        private UserInfo user;
        /// <summary>
        /// Starts true and is recomputed by both volume handlers; a false value blocks flash
        /// orders.
        /// </summary>
        private bool isValidInput;
        private SolidColorBrush invalidBrush;

        public SelectedProductTemplate()
        {
            // The user is read before InitializeComponent because the spinner setup below depends
            // on its fields.
            user = UserInfoProvider.User;

            isValidInput = true;
            invalidBrush = new SolidColorBrush(Color.FromRgb(159, 71, 71));

            InitializeComponent();

            #region 手数

            int scale = Converter.ToInt(user.Scale, 0);
            txtRange.DataContext = UserInfoProvider.User;

            volume.Value = Converter.ToDecimal(user.MinVolume, 0m);
            volume.DecimalPlaces = scale;

            // The spinner's own limits are opened to the full decimal range, so it does not clamp
            // the value; the user's range is enforced only by TestNumber and shown by the border
            // colour.
            volume.Maximum = decimal.MaxValue;
            volume.Minimum = decimal.MinValue;
            // The spin step matches the allowed decimal places, e.g. scale 2 gives DecimalPlaces 2
            // and Increment 0.01.
            volume.Increment = GetIncrement(scale);

            #endregion
        }

        /// <summary>
        /// Maps a count of decimal places to the smallest step with that precision; counts outside
        /// the listed cases fall back to a step of 1.
        /// </summary>
        public decimal GetIncrement(int places)
        {
            switch (places)
            {
                case 0: return 1M;
                case 1: return 0.1M;
                case 2: return 0.01M;
                case 3: return 0.001M;
                case 4: return 0.0001M;
                case 5: return 0.00001M;
                case 6: return 0.000001M;
                case 7: return 0.0000001M;
                case 8: return 0.00000001M;
                case 9: return 0.000000001M;
                case 10: return 0.000000001M;
                default: return 1M;
            }
        }

        private void volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // The spinner's value is revalidated as text against the user's scale and range, and
            // the border turns to invalidBrush when it fails.
            isValidInput = TestNumber(Converter.ToInt(user.Scale, 0)
                ,volume.Value.ToString()
                ,Converter.ToFloat(user.MaxVolume, 0f)
                ,Converter.ToFloat(user.MinVolume, 0f));

            borderVol.Background = isValidInput ? Brushes.Black : invalidBrush;
        }

        private void volume_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs the same check on the spinner's ContentText at each key release.
            isValidInput = TestNumber(Converter.ToInt(user.Scale, 0)
                ,volume.ContentText
                ,Converter.ToFloat(user.MaxVolume, 0f)
                ,Converter.ToFloat(user.MinVolume, 0f));

            borderVol.Background = isValidInput ? Brushes.Black : invalidBrush;
        }

        /// <summary>
        /// Returns true only for text that is non-empty, contains no minus sign, has no more
        /// fraction digits than scale allows, parses as a float and lies within [min, max]
        /// inclusive.
        /// </summary>
        private bool TestNumber(int scale,string text,float max,float min)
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
                // Everything after the first '.' is the fraction; "5." gives an empty fraction and
                // is rejected.
                string fraction = text.Substring(text.IndexOf('.') + 1);
                int len = fraction.Length;
                if (len < 1)
                {
                    return false;
                }
                // With scale 0 a fraction is accepted only if it is all zeros, so "3.00" passes on
                // to the range check while "3.5" fails.
                if (scale == 0)
                {
                    foreach (char c in fraction.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // With scale 2, "1.25" passes but "1.234" (three digits) is rejected before
                    // parsing.
                    if (len > scale)
                    {
                        return false;
                    }
                }

                try
                {
                    val = float.Parse(text);
                    return val >= min && val <= max;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // Text without a decimal point goes straight to parsing; a parse failure counts as
            // invalid instead of throwing.
            try
            {
                this.val = float.Parse(text);
                return val >= min && val <= max;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Dispatches on the clicked element's Tag and does nothing when the DataContext is not a
        /// ProductInfo.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var type = (sender as FrameworkElement).Tag.ToString();

            var product = this.DataContext as ProductInfo;
            if (product != null)
            {
                if (type == "info") //产品详细信息
                {
                    new ProductDetail(product.ProductId, product.ProductName)
                    {
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();
                }
                else if (type == "order") //新建订单
                {
                    CreateOrderManager.Create(product);
                }
                else if (type == "chart") //走势图
                {
                    StockPage.AddStock(product);
                }
                else if (type == "toggle")
                {
                    // Toggles between the expanded height 142 and the collapsed 30; any other
                    // current height becomes 142.
                    Height = Height == 142 ? 30 : 142;
                }
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Trading entry point for the buy/sell borders, where the Tag "buy" means buying and any
        /// other tag means selling.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var product = this.DataContext as ProductInfo;
            if (product == null)
            {
                return;
            }

            // Reads the current user again instead of the cached field, so trade permissions
            // reflect the latest user object.
            UserInfo user = UserInfoProvider.User;

            var border = sender as Border;
            border.Focus();
            string type = border.Tag.ToString();


            // Nothing happens unless both the user and the product allow trading, with both flags
            // compared as the string "true".
            if (user.AllowTrade != "true"
                || product.IsBuy != "true")
            {
                return;
            }

            // Without flash trading, or with ClickCount 0, a market-order dialog is opened instead
            // of sending the order directly.
            if (user.AllowFlashTrade != "true" || SystemConfig.ClickCount == 0)
            {
                new CreateOrder(product, OrderType.Market)
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }
            else
            {
                if (!isValidInput)
                {
                    PopupManager.ShowDialog("请输入有效的交易手数！", PopupStyle.Warning, "失败");
                    return;
                }

                // The order is sent only on the configured click count; with ClickCount 2 the
                // first click of a double-click (e.ClickCount 1) is ignored and the second sends
                // it.
                if (e.ClickCount == SystemConfig.ClickCount)
                {
                    int direction = type == "buy" ? 1 : 2;
                    // A buy uses the product's Buy price and a sell its Sell price, sent as the
                    // forecast price.
                    string orderPrice =
                        (direction == 1 ? product.Buy : product.Sell);
                    
                    //处理同一品种价格同一时间不变时创建重复订单问题：
                    string lastTime = product.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // The volume is read here, before the asynchronous call, so later spinner
                    // edits do not change this order.
                    decimal vol = volume.Value;

                    HttpHelper.DownloadStringAsync("Order", "Query5712", new
                    {
                        ID = UserInfoProvider.User.ID,
                        ProductsId = product.ProductId,
                        isBuyerClick = direction,
                        count = vol,
                        forecastPrice = orderPrice,
                        relStopProfitPrice = 0,
                        relStopLossPrice = 0,
                        stopProfit = 2,
                        stopLoss = 2,
                        queryTime = lastTime,
                        platform = SystemConfig.PlatformName
                    }, (s, ev) =>
                    {
                        // Transport errors and a null parsed result both lead to the same failure
                        // popup, while an empty response body is ignored silently.
                        if (HttpHelper.ExceptionOccur(ev))
                        {
                            PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                            return;
                        }

                        string strResult = Encoding.UTF8.GetString(ev.Result);
                        if (string.IsNullOrEmpty(strResult))
                        {
                            return;
                        }

                        var result = JsonHelper.DeserializeResult(strResult, InterfaceType.API);

                        if (result != null)
                        {
                            if (result.Success == "true")
                            {
                                PopupManager.ShowDialog("订单创建成功！", PopupStyle.Success, "成功");
                            }
                            else
                            {
                                // When the server reports failure, its own message is shown.
                                PopupManager.ShowDialog(result.Message, PopupStyle.Warning, "警告");
                            }
                        }
                        else
                        {
                            PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                        }
                    });
                }

            }
        }

        /// <summary>
        /// Sets the cursor and tooltip to match the click-count mode; with flash trading off or
        /// ClickCount 0 the default cursor and the plain order tooltip are used, and other
        /// ClickCount values leave both unchanged.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                if (SystemConfig.ClickCount == 0 
                    || UserInfoProvider.User.AllowFlashTrade != "true")
                {
                    Mouse.OverrideCursor = null;
                    border.ToolTip = "创建订单";
                    return;
                }

                string type = border.Tag.ToString();
                if (SystemConfig.ClickCount == 1)
                {
                    Mouse.OverrideCursor = SystemConfig.Cursor1;
                    if (type == "sell")
                    {
                        border.ToolTip = "单击闪电交易卖出";
                    }
                    else
                    {
                        border.ToolTip = "单击闪电交易买入";
                    }
                }
                else if (SystemConfig.ClickCount == 2)
                {
                    Mouse.OverrideCursor = SystemConfig.Cursor2;
                    if (type == "sell")
                    {
                        border.ToolTip = "双击闪电交易卖出";
                    }
                    else
                    {
                        border.ToolTip = "双击闪电交易买入";
                    }
                }
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                // Mouse.OverrideCursor applies to the whole application, so it is cleared on leave
                // to keep the flash-trade cursor from persisting elsewhere.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
