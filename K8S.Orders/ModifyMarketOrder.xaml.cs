/*
 * Dialog for changing the stop-loss and take-profit prices of an open order, which is bound as the
 * window's DataContext. The constructor gives both numeric inputs the user's price scale and fills
 * in any existing trigger with its point distance and money amount. Range checks are left to
 * TestNumber, which tests against the profitMin/profitMax and lossMin/lossMax fields. Update and
 * the two checkbox handlers recompute those bounds and then rerun NumericUpDown_ValueChanged, so
 * row borders, the shared error banner and the computed amounts follow the new range. Submitting
 * posts both flags and prices through HttpHelper and closes the window only when the reply reports
 * success.
 */
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace K8S.Orders
{
    public partial class ModifyMarketOrder : BaseForm
    {
        /// <summary>
        /// Take-profit bounds used by TestNumber. They are reassigned by Update and cbProfit_Click;
        /// until one of them runs, both hold zero.
        /// </summary>
        decimal profitMin;
        decimal profitMax;
        /// <summary>
        /// Stop-loss bounds used by TestNumber, set by Update and cbLoss_Click in the same way as
        /// the profit bounds.
        /// </summary>
        decimal lossMin;
        decimal lossMax;
        decimal volMax;
        decimal volMin;
        /// <summary>
        /// Number of decimal places taken from the user's settings. It sets the inputs' precision,
        /// their step, the most fraction digits TestNumber accepts, and the "f" format of every
        /// computed amount.
        /// </summary>
        int scale;

        decimal openPrice;
        /// <summary>
        /// Smallest price step for the current scale. Besides being the spin step, it serves as the
        /// lower bound of a sell order's profit range and a buy order's loss range.
        /// </summary>
        decimal increment;

        /// <summary>
        /// Row borders are compared with this exact instance by reference when deciding whether the
        /// loss row is valid. A row counts as valid only if its background was assigned from this
        /// field.
        /// </summary>
        SolidColorBrush validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
        SolidColorBrush invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));

        /// <summary>
        /// Without an order the window's DataContext stays null, so the value, key and submit
        /// handlers all return early.
        /// </summary>
        public ModifyMarketOrder()
        {
            InitializeComponent();
            CanResize = false;

            
            txtShortName.DataContext = UserInfoProvider.User;
        }

        public ModifyMarketOrder(OrderInfo order)
        {
            // The brushes are replaced before any border is painted, so the reference comparison
            // with validBrush still matches: every later assignment uses these new instances.
            validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
            invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));

            InitializeComponent();
            CanResize = false;

            txtTime.DataContext = UserInfoProvider.User;
            txtShortName.DataContext = UserInfoProvider.User;

            scale = Converter.ToInt(UserInfoProvider.User.Scale);

            // The controls get the widest possible range so they never clamp a typed value. The
            // real limits are applied by TestNumber, which paints the row instead.
            numProfit.Maximum = numLoss.Maximum = decimal.MaxValue;
            numProfit.Minimum = numLoss.Minimum = decimal.MinValue;

            numProfit.DecimalPlaces = numLoss.DecimalPlaces = scale;
            // For example, a scale of 2 gives a step of 0.01 and shows two decimal places.
            increment = GetIncrement(scale);
            numProfit.Increment = numLoss.Increment = increment;


            volMax = Converter.ToDecimal(UserInfoProvider.User.MaxVolume, 5);
            volMin = Converter.ToDecimal(UserInfoProvider.User.MinVolume, 1);

            DataContext = order;

            // Opening price is the base for every point distance shown in this window, both here
            // and in the value handlers.
            openPrice = Converter.ToDecimal(order.OpenPrice);

            // An existing take-profit shows up as a checked box with the placeholder border
            // hidden, which matches what cbProfit_Click does when the box is ticked.
            if (order.IsProfit == "true")
            {
                cbProfit.IsChecked = true;
                borderProfit.Visibility = Visibility.Collapsed;


                decimal profitPrice = Converter.ToDecimal(order.ProfitPrice);

                decimal point;
                // For "买" the distance is trigger minus open, otherwise open minus trigger. The
                // amount is that distance times ContractNumber times OrderCount. Example: open
                // 100, trigger 105, ContractNumber 10, OrderCount 2 gives a point of 5 and an
                // amount of 100.
                if (order.Deal == "买")
                {
                    point = profitPrice - openPrice;
                    txtProPoint.Text = point + "";
                    txtProfit.Text = (float)point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount) + "";
                }
                else
                {
                    point = openPrice - profitPrice;
                    txtProPoint.Text = point + "";
                    txtProfit.Text = (float)point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount) + "";
                }

                // The input is seeded with the stored trigger price. The text fields above are
                // left unformatted until a handler rewrites them with the scale format.
                numProfit.Value = profitPrice;
            }

            if (order.IsLoss == "true")
            {
                cbLoss.IsChecked = true;
                borderLoss.Visibility = Visibility.Collapsed;


                 // The stop-loss row is filled the same way as the profit row. For a "买" order
                 // with a trigger below the open price, the point and amount come out negative.
                 decimal lossPrice = Converter.ToDecimal(order.LossPrice);

                 decimal point;
                if (order.Deal == "买")
                {
                    point = lossPrice - openPrice;
                    txtLossPoint.Text = point + "";
                    txtLoss.Text = (float)point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount) + "";
                }
                else
                {
                    point = openPrice - lossPrice;
                    txtLossPoint.Text = point + "";
                    txtLoss.Text = (float)point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount) + "";
                }

                numLoss.Value = lossPrice;
            }
        }

        void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close and info text blocks share this handler and are told apart only by their
            // Tag string; any other tag does nothing.
            string tag = (sender as TextBlock).Tag.ToString();

            if (tag == "close")
            {
                Close();
            }
            else if (tag == "info")
            {
                OrderInfo order = DataContext as OrderInfo;
                if (order == null)
                { return; }

                // Opens the product detail modally, centred on the application's main window, for
                // the order's product.
                ProductDetail detail = new ProductDetail(order.ProductID, order.ProductName);
                detail.Owner = Application.Current.MainWindow;
                detail.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                detail.ShowDialog();
            }

        }

        /// <summary>
        /// Validates the checked rows from the controls' numeric Value. Other methods call it with
        /// null arguments, which is fine because neither argument is read. The loss row is handled
        /// before the profit row so the profit branch can see the loss row's brush.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            OrderInfo order = DataContext as OrderInfo;

            if (order == null)
            {
                return;
            }

            // Each checked row sets borderSubmitErr; a valid profit row keeps a checked, invalid
            // loss row's banner.
            if (cbLoss.IsChecked == true)
            {
                // An invalid value clears the row's amounts instead of showing figures for an
                // out-of-range trigger.
                bool correct = TestNumber(scale, numLoss.Value + "", lossMax, lossMin);
                if (!correct)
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
                        float point = Converter.ToFloat(numLoss.Value) - (float)openPrice;
                        // Distances are computed in float and printed with the scale. Example:
                        // scale 2 and a point of 1.5 prints "1.50".
                        txtLossPoint.Text = point.ToString("f" + scale);
                        txtLoss.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                    else
                    {
                        float point = (float)openPrice - Converter.ToFloat(numLoss.Value);
                        txtLossPoint.Text = point.ToString("f" + scale);
                        txtLoss.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                }
            }

            if (cbProfit.IsChecked == true)
            {
                bool correct = TestNumber(scale, numProfit.Value + "", profitMax , profitMin);

                if (!correct)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                    txtProPoint.Text = "";
                    borderSubmitErr.Visibility = Visibility.Visible;
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    // The banner is hidden only when the loss row is unchecked or still painted
                    // with validBrush. Otherwise an invalid loss row would lose its warning.
                    if (cbLoss.IsChecked != true || (numLoss.Parent as Border).Background == validBrush)
                    {
                        borderSubmitErr.Visibility = Visibility.Collapsed;
                    }
                    
                    if (order.Deal == "买")
                    {
                        float point = Converter.ToFloat(numProfit.Value) - (float)openPrice;
                        txtProPoint.Text = point.ToString("f" + scale);
                        txtProfit.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                    else
                    {
                        float point = (float)openPrice - Converter.ToFloat(numProfit.Value);
                        txtProPoint.Text = point.ToString("f" + scale);
                        txtProfit.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as NumericUpDown_ValueChanged, but this one reads ContentText, the text
        /// currently in the control, so feedback follows each keystroke rather than the committed
        /// Value.
        /// </summary>
        private void NumericUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            OrderInfo order = DataContext as OrderInfo;

            if (order == null)
            {
                return;
            }

            if (cbLoss.IsChecked == true)
            {
                // Text such as "12.3456" with a scale of 2, or text that will not parse, fails
                // here and clears the loss amounts.
                bool correct = TestNumber(scale, numLoss.ContentText, lossMax, lossMin);
                if (!correct)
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
                        float point = Converter.ToFloat(numLoss.ContentText) - (float)openPrice;
                        txtLossPoint.Text = point.ToString("f" + scale);
                        txtLoss.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                    else
                    {
                        float point = (float)openPrice - Converter.ToFloat(numLoss.ContentText);
                        txtLossPoint.Text = point.ToString("f" + scale);
                        txtLoss.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                }
            }

            if (cbProfit.IsChecked == true)
            {
                bool correct = TestNumber(scale, numProfit.ContentText, profitMax , profitMin);

                if (!correct)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    borderSubmitErr.Visibility = Visibility.Visible;

                    txtProfit.Text = "";
                    txtProPoint.Text = "";
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    if (cbLoss.IsChecked != true || (numLoss.Parent as Border).Background == validBrush)
                    {
                        borderSubmitErr.Visibility = Visibility.Collapsed;
                    }
                    
                    if (order.Deal == "买")
                    {
                        // Converter.ToFloat is applied to the raw text, so the distance reflects
                        // exactly what is typed.
                        float point = Converter.ToFloat(numProfit.ContentText) - (float)openPrice;
                        txtProPoint.Text = point.ToString("f" + scale);
                        txtProfit.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                    else
                    {
                        float point = (float)openPrice - Converter.ToFloat(numProfit.ContentText);
                        txtProPoint.Text = point.ToString("f" + scale);
                        txtProfit.Text = (point * Converter.ToFloat(order.ContractNumber) * Converter.ToFloat(order.OrderCount)).ToString("f" + scale);
                    }
                }
            }
        }

        /// <summary>
        /// Ticking the box fills the row with the edge of its allowed range. For "卖" it uses the
        /// minimum, Buy minus LossSize; otherwise it uses the maximum, Sell plus LossSize. Both
        /// cases then revalidate.
        /// </summary>
        private void cbLoss_Click(object sender, RoutedEventArgs e)
        {
            if (cbLoss.IsChecked == true)
            {
                borderLoss.Visibility = Visibility.Collapsed;
                txtLoss.Visibility = Visibility.Visible;


                OrderInfo order = DataContext as OrderInfo;
                if (order != null)
                {
                    if (order.Deal == "卖")
                    {
                        // Note that this takes the Buy price for "卖", while Update takes Sell for
                        // the same side. The last of the two to run decides the range.
                        lossMin = Converter.ToDecimal(order.Buy) - Converter.ToDecimal(order.LossSize);
                        lossMax = decimal.MaxValue;
                        numLoss.Value = lossMin;
                    }
                    else
                    {
                        lossMax = Converter.ToDecimal(order.Sell) + Converter.ToDecimal(order.LossSize);
                        lossMin = increment;

                        numLoss.Value = lossMax;
                    }
                }
            }
            else
            {
                borderLoss.Visibility = Visibility.Visible;
                txtLoss.Visibility = Visibility.Collapsed;

                // Unticking only hides the amount and clears the point text. The stored bounds and
                // numLoss.Value are left as they were.
                txtLossPoint.Text = "";
            }

            // Revalidates so the banner and borders reflect the new checked state.
            NumericUpDown_ValueChanged(null, null);
        }

        private void cbProfit_Click(object sender, RoutedEventArgs e)
        {
            if (cbProfit.IsChecked == true)
            {
                borderProfit.Visibility = Visibility.Collapsed;
                txtProfit.Visibility = Visibility.Visible;

                OrderInfo order = DataContext as OrderInfo;
                if (order != null)
                {
                    if (order.Deal == "卖")
                    {
                        // A "卖" order's profit range runs from one increment up to Buy minus
                        // ProfitSize, and the input is seeded with that upper limit.
                        profitMax = Converter.ToDecimal(order.Buy) - Converter.ToDecimal(order.ProfitSize);
                        profitMin = increment;

                        numProfit.Value = profitMax;
                    }
                    else
                    {
                        // Any other deal gets a profit range from Sell plus ProfitSize upward,
                        // with no upper limit, and the input starts at the lower limit.
                        profitMin = Converter.ToDecimal(order.Sell) + Converter.ToDecimal(order.ProfitSize);
                        profitMax = decimal.MaxValue;
                        numProfit.Value = profitMin;

                        txtProPoint.Text = "";
                    }
                }
            }
            else
            {
                borderProfit.Visibility = Visibility.Visible;
                txtProfit.Visibility = Visibility.Collapsed;
            }

            NumericUpDown_ValueChanged(null, null);
        }


        /// <summary>
        /// Maps a decimal-place count to one unit in the last place, for example 3 to 0.001. Counts
        /// outside 0 to 10 fall back to a step of 1.
        /// </summary>
        public decimal GetIncrement(int places)
        {
            switch (places)
            {
                case 0: return 1;
                case 1: return 0.1M;
                case 2: return 0.01M;
                case 3: return 0.001M;
                case 4: return 0.0001M;
                case 5: return 0.00001M;
                case 6: return 0.000001M;
                case 7: return 0.0000001M;
                case 8: return 0.00000001M;
                case 9: return 0.000000001M;
                case 10: return 0.0000000001M;
                default: return 1;
            }
        }

        /// <summary>
        /// Returns true only for non-empty text that parses as a decimal within min and max, both
        /// ends inclusive. The number of fraction digits is checked before parsing.
        /// </summary>
        private bool TestNumber(int scale, string str, decimal max, decimal min)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            if (str.Contains("."))
            {
                // Everything after the first dot is taken as the fraction. A trailing dot such as
                // "5." leaves it empty and is rejected.
                string s = str.Substring(str.IndexOf('.') + 1);
                int len = s.Length;

                if (len < 1)
                {
                    return false;
                }

                // With a scale of zero, a fraction is allowed only if it is all zeros. "5.00"
                // passes, "5.10" fails.
                if (scale == 0)
                {
                    foreach (char c in s.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Example: with a scale of 2, "1.25" passes this check and "1.250" fails, even
                    // though they are the same number.
                    if (len > scale)
                    {
                        return false;
                    }
                }

                try
                {
                    // decimal.Parse uses the current culture. Any parse failure, including
                    // overflow, is caught and reported as invalid.
                    decimal number = decimal.Parse(str);

                    return number >= min && number <= max;
                }
                catch(Exception)
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    decimal number = decimal.Parse(str);

                    return number >= min && number <= max;
                }
                catch
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Every text change recomputes the bounds and revalidates both rows.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Rebuilds both ranges from the order's live prices and the ProfitSize and LossSize
        /// distances, writes them as limit labels, and then runs both validators. Any exception
        /// along the way is swallowed, so a failure leaves the previous labels and bounds in place.
        /// </summary>
        void Update()
        {
            try
            {
                OrderInfo order = DataContext as OrderInfo;
                if (order == null)
                {
                    return;
                }


                // For "卖" the reference is Sell. Example: Sell 50, ProfitSize 2 and LossSize 3
                // give the labels "<48" and ">47".
                if (order.Deal == "卖")
                {
                    decimal p = Converter.ToDecimal(order.Sell);

                    profitMax = p - Converter.ToDecimal(order.ProfitSize);
                    profitMin = increment;

                    txtProLimit.Text = "<" + profitMax;

                    lossMin = p - Converter.ToDecimal(order.LossSize);
                    lossMax = decimal.MaxValue;
                    txtLossLimit.Text = ">" + lossMin;
                }
                else
                {
                    // For any other deal the reference is Buy. Take-profit must be at least Buy
                    // plus ProfitSize, and stop-loss at most Buy plus LossSize.
                    decimal p = Converter.ToDecimal(order.Buy);

                    profitMin = p + Converter.ToDecimal(order.ProfitSize);
                    profitMax = decimal.MaxValue;
                    txtProLimit.Text = ">" + profitMin;

                    lossMax = p + Converter.ToDecimal(order.LossSize);
                    lossMin = increment;
                    txtLossLimit.Text = "<" + lossMax;
                }


                // Both validators run, the Value-based one first and the text-based one second, so
                // the borders and banner end up showing the typed text.
                NumericUpDown_ValueChanged(null, null);
                NumericUpDown_KeyUp(null, null);
            }
            catch
            {
            }
        }

    
        /// <summary>
        /// Sends the modification. Nothing happens unless the user may trade and the order's IsSell
        /// flag is "true"; both checks fail silently.
        /// </summary>
        private void borderSub_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            borderSub.Focus();

            if (UserInfoProvider.User.AllowTrade != "true") { return; }

            OrderInfo order = DataContext as OrderInfo;

            if (order == null || order.IsSell != "true")
            {
                return;
            }

            // The request encodes each row as 1 when ticked and 2 when not. The prices are sent in
            // either case.
            int loss = (cbLoss.IsChecked == true) ? 1 : 2;
            int profit = (cbProfit.IsChecked == true) ? 1 : 2;
            decimal ls = numLoss.Value;

            // The only price check here is that a ticked row's value is above zero. Each failed
            // check shows its own warning and stops before any request is made.
            if (loss == 1 && ls <= 0)
            {
                PopupManager.ShowDialog("止损价格错误！", PopupStyle.Warning, "警告");

                return;
            }


            decimal ps = numProfit.Value;
            if (profit == 1 && ps <= 0)
            {
                PopupManager.ShowDialog("止盈价格错误！", PopupStyle.Warning, "警告");

                return;
            }

            // The button is disabled while the request is in flight. Every failure path below
            // enables it again, and success closes the window.
            borderSub.IsEnabled = false;
            // The request carries the two flags, both trigger prices, the order id and the
            // configured platform name. The callback receives the raw reply bytes.
            HttpHelper.DownloadStringAsync("Order", "Query5714", new { loss, profit, losstrigger = ls, profittrigger = ps, oid = order.OrderID, platform = SystemConfig.PlatformName }
            , (s, ev) =>
             {
                 // A transport error, an empty body and a reply that cannot be deserialized all
                 // show the same generic failure message.
                 if (HttpHelper.ExceptionOccur(ev))
                 {
                     PopupManager.ShowDialog("出现错误，修改失败！", PopupStyle.Warning, "警告");

                     borderSub.IsEnabled = true;
                     return;
                 }

                 string result = System.Text.Encoding.UTF8.GetString(ev.Result);

                 if (string.IsNullOrEmpty(result))
                 {
                     PopupManager.ShowDialog("出现错误，修改失败！", PopupStyle.Warning, "警告");

                     borderSub.IsEnabled = true;
                     return;
                 }

                 JsonResult res = JsonHelper.DeserializeResult(result, InterfaceType.API);
                 if (res != null)
                 {
                     // The reply's Success field is compared as the string "true". For any other
                     // value, the server's Message is shown as the warning.
                     if (res.Success == "true")
                     {
                         PopupManager.ShowDialog("修改成功！", PopupStyle.Success, "成功");

                         Close();

                     }
                     else
                     {
                         PopupManager.ShowDialog(res.Message, PopupStyle.Warning, "警告");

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
