/*
 * Lets the user change the stop-loss and take-profit prices of an existing entrust order. The
 * constructor that takes an order stores it as the DataContext, sets both numeric inputs to the
 * user's decimal scale, and derives the allowed loss and profit price ranges from the open price
 * and the order's ProfitSize and LossSize. The value-changed and key-up handlers check each
 * enabled input against those ranges, colour its border, fill in the point distance and amount,
 * and show or hide the submit error banner. The check box handlers fill in a starting price and
 * then rerun that check. Submitting posts both flags and prices through HttpHelper to
 * "Order"/"Query5910" and closes the window when the server reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Model.DataModel;
using K8S.Controls;
using K8S.Common;
using K8S.Model;
using K8S.Base;
using System.Windows.Media;
using System.Text;
using TAlex.WPF.Controls;

namespace K8S.Orders
{
    /// <summary>
    /// ModifyEntrustOrder.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyEntrustOrder : BaseForm
    {
        /// <summary>
        /// Number of decimal places taken from the user's Scale; it sets the inputs' DecimalPlaces,
        /// the step size, TestNumber's digit limit and the "f" format of every computed text.
        /// </summary>
        private int scale;
        /// <summary>
        /// Set to 1 when the order's EntrustType is "限价交易" and to 2 for any other value.
        /// </summary>
        private int entrustType;
        /// <summary>
        /// Allowed price ranges for the take-profit and stop-loss inputs, filled in by the order
        /// constructor; TestNumber treats both ends as inclusive.
        /// </summary>
        private decimal profitMin;
        private decimal profitMax;
        private decimal lossMin;
        private decimal lossMax;
        /// <summary>
        /// Smallest step of the numeric inputs, 10 to the power of minus scale; the lower bound on
        /// the side without an offset.
        /// </summary>
        private decimal increment;
        /// <summary>
        /// Both buy and sell end up equal to the order's open price, whatever the deal direction.
        /// </summary>
        private decimal buy;
        private decimal sell;
        private UserInfo user = UserInfoProvider.User;
        private SolidColorBrush validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
        private SolidColorBrush invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));

        /// <summary>
        /// Sets up only the components and the short-name binding; DataContext stays null, so the
        /// value, key and submit handlers return early.
        /// </summary>
        public ModifyEntrustOrder()
        {
            InitializeComponent();
            CanResize = false;

            txtShortName.DataContext = UserInfoProvider.User;
        }
        

        /// <summary>
        /// Every handler depends on the state set here: the DataContext order, the scale and
        /// increment, and the four range fields.
        /// </summary>
        public ModifyEntrustOrder(EntrustOrderInfo order)
        {
            user = UserInfoProvider.User;
            validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
            invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));
            
            InitializeComponent();
            CanResize = false;

            txtTime.DataContext = UserInfoProvider.User;
            txtShortName.DataContext = UserInfoProvider.User;

            scale = Converter.ToInt(UserInfoProvider.User.Scale, 0);
            // The controls' own limits are opened to the full decimal range so they don't clamp a
            // value; the range is enforced by TestNumber against the fields below.
            numProfit.Maximum = numLoss.Maximum = decimal.MaxValue;
            numProfit.Minimum = numLoss.Minimum = decimal.MinValue;
            numProfit.DecimalPlaces = numLoss.DecimalPlaces = scale;
            // For example, a scale of 2 gives an increment of 0.01, so each click of the up/down
            // buttons moves the price by one hundredth.
            increment = GetIncrement(scale);
            numProfit.Increment = numLoss.Increment = increment;

            // The handlers get the order back from DataContext, so it must be set before any input
            // event can do anything useful.
            this.DataContext = order;
            this.txtDePrice.Text = order.OpenPrice;
            if (order.EntrustType == "限价交易")
            {
                entrustType = 1;
                if (order.Deal == "买")
                {
                    this.txtEntrustType.Text = "限价买入";
                }
                else
                {
                    this.txtEntrustType.Text = "限价卖出";
                }
            }
            else
            {
                entrustType = 2;
                if (order.Deal == "买")
                {
                    this.txtEntrustType.Text = "止损买入";
                }
                else
                {
                    this.txtEntrustType.Text = "止损卖出";
                }
            }

            // The deadline label comes from the user's setting, not from the order: "1" and "2"
            // pick the two fixed labels and every other value falls to the last one.
            if (user.EntrustDeadLine == "1")
            {
                this.txtDeadline.Text = "当日有效";
            }
            else if (user.EntrustDeadLine == "2")
            {
                this.txtDeadline.Text = "当周有效";
            }
            else
            {
                this.txtDeadline.Text = "长期有效";
            }

            // Buy side: take-profit must reach at least open price plus ProfitSize, and stop-loss
            // may go up to open price plus LossSize but no lower than one increment. For example,
            // an open price of 100 with a ProfitSize of 2 gives profitMin 102, shown as ">102".
            if (order.Deal == "买")
            {
                buy = Converter.ToDecimal(order.OpenPrice, 0);
                sell = buy;
                profitMin = sell + Converter.ToDecimal(order.ProfitSize, 0);
                profitMax = decimal.MaxValue;
                lossMax = sell + Converter.ToDecimal(order.LossSize, 0);
                lossMin = increment;
                this.txtLossLimit.Text = "<" + lossMax;
                this.txtProLimit.Text = ">" + profitMin;
            }
            else
            {
                // Sell side mirrors the buy side: take-profit may be at most open price minus
                // ProfitSize and no lower than one increment, and stop-loss must be at least open
                // price minus LossSize. For example, an open price of 100 with a ProfitSize of 2
                // gives profitMax 98, shown as "<98".
                sell = Converter.ToDecimal(order.OpenPrice, 0);
                buy = sell;
                profitMax = buy - Converter.ToDecimal(order.ProfitSize, 0);
                profitMin = increment;
                lossMin = buy - Converter.ToDecimal(order.LossSize, 0);
                lossMax = decimal.MaxValue;
                this.txtLossLimit.Text = ">" + lossMin;
                this.txtProLimit.Text = "<" + profitMax;
            }
            // The flags are strings compared with "true". A saved take-profit ticks the box,
            // collapses borderProfit and loads the stored ProfitPrice into the input.
            if (order.IsProfit == "true")
            {
                cbProfit.IsChecked = true;
                this.borderProfit.Visibility = Visibility.Collapsed;
                numProfit.Value = Converter.ToDecimal(order.ProfitPrice, 0);
            }
            // Same as the profit block above, for the stop-loss flag, border and stored LossPrice.
            if (order.IsLoss == "true")
            {
                cbLoss.IsChecked = true;
                this.borderLoss.Visibility = Visibility.Collapsed;
                numLoss.Value = Converter.ToDecimal(order.LossPrice, 0);
            }
        }

        /// <summary>
        /// Returns 10 to the power of minus places for 0 through 10, so 4 gives 0.0001; negative
        /// values or values above 10 fall to the default of 1.
        /// </summary>
        public decimal GetIncrement(int places)
        {
            switch (places)
            {
                case 0:
                    return 1m;
                case 1:
                    return 0.1m;
                case 2:
                    return 0.01m;
                case 3:
                    return 0.001m;
                case 4:
                    return 0.0001m;
                case 5:
                    return 0.00001m;
                case 6:
                    return 0.000001m;
                case 7:
                    return 0.0000001m;
                case 8:
                    return 0.00000001m;
                case 9:
                    return 0.000000001m;
                case 10:
                    return 0.0000000001m;
                default:
                    return 1.0m;
            }
        }

        /// <summary>
        /// Returns true only if str parses as a decimal within min..max inclusive and has no more
        /// fraction digits than scale allows. Null or empty text, a trailing ".", or a parse
        /// exception all give false. With scale 2, "98.5" passes the digit check and "98.555" fails
        /// it; with scale 0, "12.00" passes and "12.50" fails. When the caller passes a decimal's
        /// ToString, trailing zeros that the value carries count as digits.
        /// </summary>
        private bool TestNumber(int scale, string str, decimal max, decimal min)
        {
            if (string.IsNullOrEmpty(str)) return false;
            decimal dec;
            bool valid;
            if (str.Contains("."))
            {
                string frac = str.Substring(str.IndexOf('.') + 1);
                int len = frac.Length;
                if (len < 1) return false;
                // With no decimal places allowed, a fraction made only of zeros is still a whole
                // number, so only a nonzero digit rejects it.
                if (scale == 0)
                {
                    foreach (char c in frac.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else if (len > scale)
                {
                    return false;
                }
                try
                {
                    dec = Decimal.Parse(str);
                    valid = dec >= min && dec <= max;
                }
                catch (Exception)
                {
                    valid = false;
                }
            }
            else
            {
                try
                {
                    dec = Decimal.Parse(str);
                    valid = dec >= min && dec <= max;
                }
                catch
                {
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// The clicked TextBlock's Tag chooses the action: "close" closes this window, and "info"
        /// opens a modal ProductDetail for the order's product, centred over the main window.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "close")
            {
                Close();
            }
            else if (tag == "info")
            {
                EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
                if (order == null) return;
                var detail = new ProductDetail(order.ProductID, order.ProductName);
                detail.Owner = Application.Current.MainWindow;
                detail.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                detail.ShowDialog();
            }
        }

        /// <summary>
        /// Validates whichever inputs are enabled, loss first and then profit, using the committed
        /// numeric Value. The check box handlers also call it with null arguments, which it never
        /// reads.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
            if (order == null) return;
            bool testL = true;
            if (cbLoss.IsChecked == true)
            {
                // A failed check paints the input's border red, shows the banner and blanks the
                // point and amount texts, so no stale figures stay on screen.
                testL = TestNumber(scale, numLoss.Value.ToString(), lossMax, lossMin);//测试止损是否合法
                if (!testL)
                {
                    (numLoss.Parent as Border).Background = invalidBrush;
                    borderSubmitErr.Visibility = Visibility.Visible;
                    txtLoss.Text = "";
                    txtLossPoint.Text = "";
                }
                else
                {
                    (numLoss.Parent as Border).Background = validBrush;
                    borderSubmitErr.Visibility = Visibility.Collapsed;
                    // Points are the price minus the open price on the buy side and the open price
                    // minus the price on the sell side. The amount is points times ContractNumber
                    // times OrderCount. For example, a buy at 100 with a loss of 98, 10 contracts
                    // and a count of 2 gives -2 points and -40, shown as "-40.00" at scale 2.
                    if (order.Deal == "买")
                    {
                        float lossPoint = Converter.ToFloat(numLoss.Value, 0) - (float)sell;
                        txtLossPoint.Text = lossPoint.ToString("f" + scale);
                        txtLoss.Text = (lossPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                    else
                    {
                        float lossPoint = (float)buy - Converter.ToFloat(numLoss.Value, 0);
                        txtLossPoint.Text = lossPoint.ToString("f" + scale);
                        txtLoss.Text = (lossPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                }
            }
            bool testP = true;
            if (cbProfit.IsChecked == true)
            {
                testP = TestNumber(scale, numProfit.Value.ToString(), profitMax, profitMin);//测试止盈是否合法
                if (!testP)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                    txtProPoint.Text = "";
                    borderSubmitErr.Visibility = Visibility.Visible;
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    borderSubmitErr.Visibility = Visibility.Collapsed;
                    if (order.Deal == "买")
                    {
                        float profitPoint = Converter.ToFloat(numProfit.Value, 0) - (float)sell;
                        txtProPoint.Text = profitPoint.ToString("f" + scale);
                        txtProfit.Text = (profitPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                    else
                    {
                        float profitPoint = (float)buy - Converter.ToFloat(numProfit.Value, 0);
                        txtProPoint.Text = profitPoint.ToString("f" + scale);
                        txtProfit.Text = (profitPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                }
            }

            // This overrides the banner state set inside both blocks above: it is hidden only when
            // both enabled inputs pass and the order's IsSell is "true"; otherwise it stays
            // visible.
            if (testL && testP && order.IsSell == "true")
                borderSubmitErr.Visibility = Visibility.Collapsed;
            else
                borderSubmitErr.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same checks and calculations as the value-changed handler, but it reads the typed
        /// ContentText, so text the user hasn't committed yet is checked as each key is released,
        /// and TestNumber's fraction-digit rule applies to exactly what was typed.
        /// </summary>
        private void NumericUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
            if (order == null) return;
            bool testL = true;
            if (cbLoss.IsChecked == true)
            {
                testL = TestNumber(scale, numLoss.ContentText, lossMax, lossMin);//测试止损是否合法
                if (!testL)
                {
                    (numLoss.Parent as Border).Background = invalidBrush;
                    borderSubmitErr.Visibility = Visibility.Visible;
                    txtLoss.Text = "";
                    txtLossPoint.Text = "";
                }
                else
                {
                    (numLoss.Parent as Border).Background = validBrush;
                    borderSubmitErr.Visibility = Visibility.Collapsed;
                    if (order.Deal == "买")
                    {
                        float lossPoint = Converter.ToFloat(numLoss.ContentText, 0) - (float)sell;
                        txtLossPoint.Text = lossPoint.ToString("f" + scale);
                        txtLoss.Text = (lossPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                    else
                    {
                        float lossPoint = (float)buy - Converter.ToFloat(numLoss.ContentText, 0);
                        txtLossPoint.Text = lossPoint.ToString("f" + scale);
                        txtLoss.Text = (lossPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                }
            }
            bool testP = true;
            if (cbProfit.IsChecked == true)
            {
                testP = TestNumber(scale, numProfit.ContentText, profitMax, profitMin);//测试止盈是否合法
                if (!testP)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    borderSubmitErr.Visibility = Visibility.Visible;
                    txtProfit.Text = "";
                    txtProPoint.Text = "";
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    borderSubmitErr.Visibility = Visibility.Collapsed;
                    if (order.Deal == "买")
                    {
                        float profitPoint = Converter.ToFloat(numProfit.ContentText, 0) - (float)sell;
                        txtProPoint.Text = profitPoint.ToString("f" + scale);
                        txtProfit.Text = (profitPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                    else
                    {
                        float profitPoint = (float)buy - Converter.ToFloat(numProfit.ContentText, 0);
                        txtProPoint.Text = profitPoint.ToString("f" + scale);
                        txtProfit.Text = (profitPoint * Converter.ToFloat(order.ContractNumber, 0) * Converter.ToFloat(order.OrderCount, 0)).ToString("f" + scale);
                    }
                }
            }
            if (testL && testP && order.IsSell == "true")
                borderSubmitErr.Visibility = Visibility.Collapsed;
            else
                borderSubmitErr.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Ticking the box shows the loss amount and starts the input at the edge of the allowed
        /// range nearest the open price: lossMin for a sell and lossMax for a buy. Unticking
        /// restores the cover border and clears the point text. Either way, validation reruns so
        /// the banner matches.
        /// </summary>
        private void cbLoss_Click(object sender, RoutedEventArgs e)
        {
            if (cbLoss.IsChecked == true)
            {
                this.borderLoss.Visibility = Visibility.Collapsed;
                this.txtLoss.Visibility = Visibility.Visible;
                EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
                if (order != null)
                {
                    if (order.Deal == "卖")
                    {
                        this.numLoss.Value = lossMin;
                    }
                    else
                    {
                        this.numLoss.Value = lossMax;
                    }
                }
            }
            else
            {
                this.borderLoss.Visibility = Visibility.Visible;
                this.txtLoss.Visibility = Visibility.Collapsed;
                this.txtLossPoint.Text = "";
            }
            NumericUpDown_ValueChanged(null, null);
        }

        /// <summary>
        /// Mirrors the stop-loss check box: when ticked, the starting price is profitMax for a sell
        /// and profitMin for a buy; validation reruns afterwards.
        /// </summary>
        private void cbProfit_Click(object sender, RoutedEventArgs e)
        {
            if (cbProfit.IsChecked == true)
            {
                this.borderProfit.Visibility = Visibility.Collapsed;
                this.txtProfit.Visibility = Visibility.Visible;
                EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
                if (order!=null)
                {
                    if (order.Deal == "卖")
                    {
                        this.numProfit.Value = profitMax;
                    }
                    else
                    {
                        this.numProfit.Value = profitMin;
                    }
                }
            }
            else
            {
                this.borderProfit.Visibility = Visibility.Visible;
                this.txtProfit.Visibility = Visibility.Collapsed;
                this.txtProPoint.Text = "";
            }
            NumericUpDown_ValueChanged(null, null);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// 挂单设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Focus();

            // Nothing is sent, and no message is shown, if the user's AllowTrade isn't "true" or
            // the order's IsSell isn't "true".
            if (UserInfoProvider.User.AllowTrade != "true") return;
            EntrustOrderInfo order = this.DataContext as EntrustOrderInfo;
            if (order == null || order.IsSell != "true") return;
            // 1 marks a price as enabled and 2 as disabled; the price values are sent either way.
            int stopLossFlag = cbLoss.IsChecked == true ? 1 : 2;
            int stopProfitFlag = cbProfit.IsChecked == true ? 1 : 2;
            decimal stopLoss = numLoss.Value;
            // Only enabled prices are checked here, and only for being above zero; the range
            // bounds from the constructor are not rechecked on submit.
            if (stopLossFlag == 1 && stopLoss <= 0m)
            {
                PopupManager.ShowDialog("止损价格错误！", PopupStyle.Warning, "警告");
                return;
            }
            decimal stopProfit = numProfit.Value;
            if (stopProfitFlag == 1 && stopProfit <= 0m)
            {
                PopupManager.ShowDialog("止盈价格错误！", PopupStyle.Warning, "警告");
                return;
            }

            // The submit border stays disabled while the request is in flight, so repeated clicks
            // can't send duplicate changes; each failure path below enables it again.
            borderSub.IsEnabled = false;

            // The payload carries both flags and prices, the order's OrderID as EntrustID, its
            // open price and the platform name; the lambda handles the response.
            HttpHelper.DownloadStringAsync("Order", "Query5910", new { StopLossFlag = stopLossFlag, StopProfitFlag = stopProfitFlag, StopLoss = stopLoss, StopProfit = stopProfit, EntrustID = order.OrderID, EntrustPrice = order.OpenPrice, PlatformID = SystemConfig.PlatformName }, (s, ev) =>
            {
                // Transport errors, an empty body and an unparseable reply all show the same
                // generic failure message.
                if (HttpHelper.ExceptionOccur(ev))
                {
                    PopupManager.ShowDialog("出现错误，修改失败！", PopupStyle.Warning, "警告");
                    borderSub.IsEnabled = true;
                    return;
                }
                string result = Encoding.UTF8.GetString(ev.Result);
                if (string.IsNullOrEmpty(result))
                {
                    PopupManager.ShowDialog("出现错误，修改失败！", PopupStyle.Warning, "警告");
                    borderSub.IsEnabled = true;
                    return;
                }
                JsonResult jr = JsonHelper.DeserializeResult(result);
                if (jr != null)
                {
                    // Success is a string flag; any other value shows the server's Message, while
                    // success shows a notice and closes the window.
                    if (jr.Success == "true")
                    {
                        PopupManager.ShowDialog("修改成功！", PopupStyle.Success, "成功");
                        this.Close();
                    }
                    else
                    {
                        PopupManager.ShowDialog(jr.Message, PopupStyle.Warning, "警告");
                        borderSub.IsEnabled = true;
                    }
                }
                else
                {
                    PopupManager.ShowDialog("出现错误，修改失败！", PopupStyle.Warning, "警告");
                    borderSub.IsEnabled = true;
                }
            });
        }
    }
}
