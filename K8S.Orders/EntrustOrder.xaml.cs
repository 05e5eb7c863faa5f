/*
 * Order-entry panel for picking a buyable product, choosing one of four entrust types, and
 * entering price, volume and optional stop-profit and stop-loss offsets, with each field checked
 * live before the order is posted. Selecting a product or entrust type sets the shared bound
 * fields (priceMin/priceMax, profitMin/profitMax, lossMin/lossMax) from the product stored in
 * DataContext. The two validation handlers check the inputs against those bounds through
 * TestNumber, colour each input's border, and enable or disable the submit border. The product
 * must be in DataContext before SetValue or validation runs, because each does nothing when it is
 * absent. Submitting sends one asynchronous request and uses the ordering flag to keep the button
 * disabled until the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Base;
using K8S.Common;
using K8S.Model;
using K8S.Model.DataModel;
using K8S.Controls;
using System.Windows.Media;


namespace K8S.Orders
{
    /// <summary>
    /// 支持快速交易的委托下单
    /// </summary>
    public partial class EntrustOrder : UserControl
    {
        /// <summary>
        /// Window that hosts this panel; the reply handler closes it after a successful order when
        /// it is set.
        /// </summary>
        private BaseForm parentWindow;
        public BaseForm ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        //委托价格约束  
        decimal profitMin, profitMax, lossMin, lossMax;

        //交易手数限制
        private decimal volMax, volMin;
        // True while an order request is in flight; validation then leaves the submit button off.
        private bool ordering;

        //委托价格限制
        decimal priceMin, priceMax;
        //商品小数位
        int scale;
        //委托类型
        int entrustType;
        //委托价格最小递增
        private decimal increment;

        /// <summary>
        /// Background for an input's parent Border when its value passes TestNumber.
        /// </summary>
        private SolidColorBrush validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
        /// <summary>
        /// Background for an input's parent Border when its value fails TestNumber.
        /// </summary>
        private SolidColorBrush invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));
        
        /// <summary>
        /// Reads scale, volume limits and entrust deadline from the logged-in user, then binds
        /// products. Because BindProducts selects the first product, cbProducts_SelectionChanged
        /// already runs during construction and seeds the bounds and validation.
        /// </summary>
        public EntrustOrder()
        {
            InitializeComponent();
            txtPrice.DataContext = UserInfoProvider.User;
            scale = Converter.ToInt(UserInfoProvider.User.Scale);
            // The numeric controls get the full decimal range so they never clamp input
            // themselves. Range limits are enforced only by TestNumber against the bound fields,
            // which turns the border red instead.
            numEntrustPrice.Maximum = numOrderCount.Maximum = numProfit.Maximum = numLoss.Maximum = decimal.MaxValue;
            numEntrustPrice.Minimum = numOrderCount.Minimum = numProfit.Minimum = numLoss.Minimum = Decimal.MinValue;
            // All four inputs show the product scale's number of decimals, and count, profit and
            // loss step by one unit of that scale. For example, scale 2 gives DecimalPlaces 2 and
            // Increment 0.01.
            numEntrustPrice.DecimalPlaces = numOrderCount.DecimalPlaces = numProfit.DecimalPlaces = numLoss.DecimalPlaces = scale;
            increment = GetIncrement(scale);
            numOrderCount.Increment = numProfit.Increment = numLoss.Increment = increment;

            // volMin and volMax bound the order count in both validation handlers; the label shows
            // the user's raw values.
            volMax = Converter.ToDecimal(UserInfoProvider.User.MaxVolume, 5);
            volMin = Converter.ToDecimal(UserInfoProvider.User.MinVolume, 1);
            numOrderCount.Value = Converter.ToDecimal(UserInfoProvider.User.MinVolume, 1);
            blockVolume.Text = "交易手数(" + UserInfoProvider.User.MinVolume + "-" + UserInfoProvider.User.MaxVolume + ")";

            // EntrustDeadLine "1" shows same-day validity, "2" same-week, and any other value
            // long-term.
            if (UserInfoProvider.User.EntrustDeadLine == "1")
            {
                txtTime.Text = "当日有效";
            }
            else if (UserInfoProvider.User.EntrustDeadLine == "2")
            {
                txtTime.Text = "当周有效";
            }
            else
            {
                txtTime.Text = "长期有效";
            }
            BindProducts();

        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every TextBlock wired to this handler needs a Tag. Only the "info" tag opens the
            // product detail dialog, as a modal centred on the main window.
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "info")
            {
                ProductInfo product = this.DataContext as ProductInfo;
                if (product == null)
                {
                    return;
                }

                ProductDetail window = new ProductDetail(product.ProductId, product.ProductName);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
        }

        public void BindProducts(string productid = "0")
        {
            // Only products whose IsBuy is the string "true" are listed. Selecting index 0 raises
            // SelectionChanged so the first product becomes the DataContext; with no buyable
            // products nothing is selected and DataContext is left as it was.
            IEnumerable<ProductInfo> products = ProductInfoProvider.ProductList.Where(p => p.IsBuy == "true");
            cbProducts.ItemsSource = products;
            if (products.Count() > 0)
            {
                cbProducts.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Setting SelectedItem raises cbProducts_SelectionChanged when it differs from the current
        /// item; before BindProducts has set ItemsSource the call does nothing.
        /// </summary>
        public void SetSelectedProduct(ProductInfo product)
        {
            if (cbProducts.ItemsSource != null)
            {
                cbProducts.SelectedItem = product;
            }
        }

        private void cbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProductInfo product = cbProducts.SelectedItem as ProductInfo;
            if (product != null)
            {
                // DataContext is the shared product read by SetValue, txtPrice_TextChanged, both
                // validation handlers and submit, so it must be set before the bounds and price
                // are seeded below.
                this.DataContext = cbProducts.SelectedItem;
                // Profit offsets must lie between the product's ProfitSize and 50000, and loss
                // offsets between -50000 and the product's LossSize. The inputs start at the edge
                // nearest zero, profitMin and lossMax.
                profitMin = Converter.ToInt(product.ProfitSize, 2);
                profitMax = 50000;

                lossMax = Converter.ToInt(product.LossSize, 0);
                lossMin = -50000;

                numLoss.Value = lossMax;
                numProfit.Value = profitMin;

                // SetValue sets the price bounds for the current entrust type and puts the
                // boundary price into the price box. The validation call then recolours all inputs
                // for the new product.
                SetValue();
                NumericUpDown_ValueChanged(null, null);
                borderSubmit.Focus();
            }
        }
        /// <summary>
        /// Validates from each control's committed Value, while NumericUpDown_KeyUp runs the same
        /// checks on the typed ContentText. Several handlers call this directly with null arguments
        /// to revalidate after the bounds change.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            bool countValid = true;
            bool priceValid = true;
            bool lossValid = true;
            bool profitValid = true;

            ProductInfo product = this.DataContext as ProductInfo;
            if (product == null)
            {
                return;
            }

            // Count is checked against volMin..volMax, and price against the priceMin..priceMax
            // set for the current entrust type.
            countValid = TestNumber(scale, numOrderCount.Value.ToString(), volMax, volMin);
            if (!countValid)
            {
                (numOrderCount.Parent as Border).Background = invalidBrush;
            }
            else
            {
                (numOrderCount.Parent as Border).Background = validBrush;
            }

            priceValid = TestNumber(scale, numEntrustPrice.Value.ToString(), priceMax, priceMin);
            if (!priceValid)
            {
                (numEntrustPrice.Parent as Border).Background = invalidBrush;
            }
            else
            {
                (numEntrustPrice.Parent as Border).Background = validBrush;
            }

            // Stop-loss and stop-profit are checked only when their box is ticked. When unticked,
            // lossValid and profitValid stay true and never block submit.
            if (cbLoss.IsChecked == true)
            {
                lossValid = TestNumber(scale, numLoss.Value.ToString(), lossMax, lossMin);
                if (!lossValid)
                {
                    (numLoss.Parent as Border).Background = invalidBrush;
                    txtLoss.Text = "";
                }
                else
                {
                    (numLoss.Parent as Border).Background = validBrush;
                    if (countValid)
                    {
                        if (product != null)
                        {
                            // The amount shown is offset × ContractNumber × count; for example,
                            // loss -3, contract 10 and count 2 show -60. It is cleared whenever
                            // the offset or the count is invalid.
                            txtLoss.Text = (Converter.ToFloat(numLoss.ContentText) * Converter.ToFloat(product.ContractNumber) * Converter.ToFloat(numOrderCount.ContentText)).ToString();
                        }
                    }
                    else
                    {
                        txtLoss.Text = "";
                    }

                }
            }
            if (cbProfit.IsChecked == true)
            {
                profitValid = TestNumber(scale, numProfit.Value.ToString(), profitMax, profitMin);
                if (!profitValid)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    if (countValid)
                    {
                        if (product != null)
                        {
                            txtProfit.Text = (Converter.ToFloat(numProfit.ContentText) * Converter.ToFloat(product.ContractNumber) * Converter.ToFloat(numOrderCount.ContentText)).ToString();
                        }
                    }
                    else
                    {
                        txtProfit.Text = "";
                    }
                }
            }

            // Submit is disabled and the error marker shown if any checked field fails or the
            // product is not buyable. Otherwise the button is enabled only while no order is in
            // flight.
            if (!countValid || !priceValid || !lossValid || !profitValid || product.IsBuy != "true")
            {
                borderSubmit.IsEnabled = false;
                borderSubmitErr.Visibility = Visibility.Visible;
            }
            else
            {
                borderSubmit.IsEnabled = !ordering;
                borderSubmitErr.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same checks as NumericUpDown_ValueChanged but reading ContentText, so text typed but not
        /// yet committed to Value is validated on each key release.
        /// </summary>
        private void NumericUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            bool countValid = true;
            bool priceValid = true;
            bool lossValid = true;
            bool profitValid = true;

            ProductInfo product = this.DataContext as ProductInfo;
            if (product == null)
            {
                return;
            }

            countValid = TestNumber(scale, numOrderCount.ContentText, volMax, volMin);
            if (!countValid)
            {
                (numOrderCount.Parent as Border).Background = invalidBrush;
            }
            else
            {
                (numOrderCount.Parent as Border).Background = validBrush;
            }

            priceValid = TestNumber(scale, numEntrustPrice.ContentText, priceMax, priceMin);
            if (!priceValid)
            {
                (numEntrustPrice.Parent as Border).Background = invalidBrush;
            }
            else
            {
                (numEntrustPrice.Parent as Border).Background = validBrush;
            }

            if (cbLoss.IsChecked == true)
            {
                lossValid = TestNumber(scale, numLoss.ContentText, lossMax, lossMin);
                if (!lossValid)
                {
                    (numLoss.Parent as Border).Background = invalidBrush;
                    txtLoss.Text = "";
                }
                else
                {
                    (numLoss.Parent as Border).Background = validBrush;
                    if (countValid)
                    {
                        if (product != null)
                        {
                            txtLoss.Text = (Converter.ToFloat(numLoss.ContentText) * Converter.ToFloat(product.ContractNumber) * Converter.ToFloat(numOrderCount.ContentText)).ToString();
                        }
                    }
                    else
                    {
                        txtLoss.Text = "";
                    }

                }
            }
            if (cbProfit.IsChecked == true)
            {
                profitValid = TestNumber(scale, numProfit.ContentText, profitMax, profitMin);
                if (!profitValid)
                {
                    (numProfit.Parent as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                }
                else
                {
                    (numProfit.Parent as Border).Background = validBrush;
                    if (countValid)
                    {
                        if (product != null)
                        {
                            txtProfit.Text = (Converter.ToFloat(numProfit.ContentText) * Converter.ToFloat(product.ContractNumber) * Converter.ToFloat(numOrderCount.ContentText)).ToString();
                        }
                    }
                    else
                    {
                        txtProfit.Text = "";
                    }
                }
            }

            if (!countValid || !priceValid || !lossValid || !profitValid || product.IsBuy !="true")
            {
                borderSubmit.IsEnabled = false;
                borderSubmitErr.Visibility = Visibility.Visible;
            }
            else
            {
                borderSubmit.IsEnabled = !ordering;
                borderSubmitErr.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the selected index as entrustType, resets the price box to that type's boundary,
        /// refreshes the bound label and revalidates.
        /// </summary>
        private void cbEntrustType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            entrustType = cbEntrustType.SelectedIndex;
            SetValue();
            txtPrice_TextChanged(null, null);
            NumericUpDown_ValueChanged(null, null);
        }

        private void cbLoss_Click(object sender, RoutedEventArgs e)
        {
            // Ticking the box hides borderLoss and shows the computed amount in txtLoss; unticking
            // reverses that. The revalidation afterwards adds the loss field to, or drops it from,
            // the submit check.
            if (cbLoss.IsChecked == true)
            {
                borderLoss.Visibility = Visibility.Collapsed;
                txtLoss.Visibility = Visibility.Visible;
            }
            else
            {
                borderLoss.Visibility = Visibility.Visible;
                txtLoss.Visibility = Visibility.Collapsed;
            }
            NumericUpDown_ValueChanged(null, null);
        }

        private void cbProfit_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle for stop-profit: ticking hides borderProfit and shows txtProfit, and the
            // revalidation adds the profit field to, or drops it from, the submit check.
            if (cbProfit.IsChecked == true)
            {
                borderProfit.Visibility = Visibility.Collapsed;
                txtProfit.Visibility = Visibility.Visible;
            }
            else
            {
                borderProfit.Visibility = Visibility.Visible;
                txtProfit.Visibility = Visibility.Collapsed;
            }
            NumericUpDown_ValueChanged(null, null);
        }

        /// <summary>
        /// Returns 10^-places for 0 to 10 decimals, so 3 gives 0.001. Any other value, including a
        /// negative one, falls back to 1.
        /// </summary>
        public decimal GetIncrement(int places)
        {
            switch (places)
            {
                case 0:
                    return 1;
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
                    return 1;
            }
        }

        /// <summary>
        /// Returns true only when str parses as a decimal within min..max inclusive and has no more
        /// fractional digits than scale allows.
        /// </summary>
        private bool TestNumber(int scale, string str,decimal max,decimal min)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            decimal tempDecimal;
            // A trailing point with no digits, such as "5.", fails. With scale 0 only zeros may
            // follow the point, so "3.00" passes and "3.5" fails; otherwise "1.234" fails at scale
            // 2.
            if (str.Contains("."))
            {
                string decimalString = str.Substring(str.IndexOf('.') + 1);
                int decimalCount = decimalString.Length;
                if (decimalCount < 1)
                {
                    return false;
                }
                if (scale == 0)
                {
                    foreach (char c in decimalString.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else if (decimalCount > scale)
                {
                    return false;
                }

                // Parse failures, such as non-numeric text, return false instead of throwing.
                try
                {
                    tempDecimal = decimal.Parse(str);
                    return tempDecimal >= min && tempDecimal <= max;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    tempDecimal = decimal.Parse(str);
                    return tempDecimal >= min && tempDecimal <= max;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes priceMin and priceMax from the product's current Buy and Sell and shows the
        /// bound in txtEnPrice. It leaves the entered price untouched, then revalidates from both
        /// Value and typed text.
        /// </summary>
        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProductInfo product = this.DataContext as ProductInfo;
            if (product != null)
            {
                switch (entrustType)
                {
                    // Types 0 and 3 cap the price at Buy or Sell minus EntrustSize, with increment
                    // as the floor; types 1 and 2 require at least Sell or Buy plus EntrustSize.
                    // For example, type 0 with Buy 100 and EntrustSize 0.5 gives increment..99.5
                    // and the label "<99.5".
                    case 0:
                        priceMax = Converter.ToDecimal(product.Buy) - Converter.ToDecimal(product.EntrustSize);
                        priceMin = increment;
                        txtEnPrice.Text = "<" + priceMax;
                        break;
                    case 1:
                        priceMin = Converter.ToDecimal(product.Sell) + Converter.ToDecimal(product.EntrustSize);
                        priceMax = decimal.MaxValue;
                        txtEnPrice.Text = ">" + priceMin;
                        break;
                    case 2:
                        priceMin = Converter.ToDecimal(product.Buy) + Converter.ToDecimal(product.EntrustSize);
                        priceMax = decimal.MaxValue;
                        txtEnPrice.Text = ">" + priceMin;
                        break;
                    case 3:
                        priceMax = Converter.ToDecimal(product.Sell) - Converter.ToDecimal(product.EntrustSize);
                        priceMin = increment;
                        txtEnPrice.Text = "<" + priceMax;
                        break;
                    default:
                        break;
                }
                NumericUpDown_ValueChanged(null, null);
                NumericUpDown_KeyUp(null, null);
            }
        }

        /// <summary>
        /// Same bound calculation as txtPrice_TextChanged, but it writes the boundary into
        /// numEntrustPrice instead of the label. A new product or entrust type therefore starts at
        /// the nearest allowed price.
        /// </summary>
        private void SetValue()
        {
            ProductInfo product = this.DataContext as ProductInfo;
            if (product != null)
            {
                switch (entrustType)
                {
                    case 0:
                        priceMax = Converter.ToDecimal(product.Buy) - Converter.ToDecimal(product.EntrustSize);
                        priceMin = increment;
                        numEntrustPrice.Value = priceMax;
                        break;
                    case 1:
                        priceMin = Converter.ToDecimal(product.Sell) + Converter.ToDecimal(product.EntrustSize);
                        priceMax = decimal.MaxValue;
                        numEntrustPrice.Value = priceMin;
                        break;
                    case 2:
                        priceMin = Converter.ToDecimal(product.Buy) + Converter.ToDecimal(product.EntrustSize);
                        priceMax = decimal.MaxValue;
                        numEntrustPrice.Value = priceMin;
                        break;
                    case 3:
                        priceMax = Converter.ToDecimal(product.Sell) - Converter.ToDecimal(product.EntrustSize);
                        priceMin = increment;
                        numEntrustPrice.Value = priceMax;
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Builds and posts an order from the current inputs; it returns early unless a buyable
        /// product is selected.
        /// </summary>
        private void borderSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Focus();
            ProductInfo product = this.DataContext as ProductInfo;
            if (product == null||product.IsBuy!="true")
            {
                return;
            }

            int dealType = 0;
            decimal orderCount = numOrderCount.Value;
            // The product's last receive time is sent as text in "yyyy-MM-dd HH:mm:ss" form.
            string lastReceiveTime = product.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss");
            decimal entrustPrice = numEntrustPrice.Value;
            // Each stop flag is 1 when its box is ticked and 2 when not; the stop prices are
            // computed and sent either way.
            int stopWin = cbProfit.IsChecked == true ? 1 : 2;
            int stopLoss = cbLoss.IsChecked == true ? 1 : 2;
            decimal stopWinExchangeRatio = 0;
            decimal stopLossExchangeRatio = 0;
            int entrustPriceType = cbEntrustType.SelectedIndex;

            // Types 0 and 2 give dealType 1 and add the offsets to the entrust price; types 1 and
            // 3 give dealType 2 and subtract them. For example, type 0 with price 99.5, profit 2
            // and loss -3 gives stop prices 101.5 and 96.5; type 1 with price 101 gives 99 and
            // 104.
            if (entrustPriceType == 0 || entrustPriceType == 2)
            {
                stopWinExchangeRatio = entrustPrice + numProfit.Value;
                stopLossExchangeRatio = entrustPrice + numLoss.Value;
                dealType = 1;
            }
            else if (entrustPriceType == 1 || entrustPriceType == 3)
            {
                stopWinExchangeRatio = entrustPrice - numProfit.Value;
                stopLossExchangeRatio = entrustPrice - numLoss.Value;
                dealType = 2;
            }


            // dealType stays 0 when no entrust type is selected (index -1), so such an order is
            // not sent; neither is one with a non-positive price.
            if (entrustPrice <= 0 || dealType == 0)
            {
                return;
            }
            // The button is disabled and ordering is set before the request, so revalidation
            // during the wait cannot re-enable submit.
            borderSubmit.IsEnabled = false;
            ordering = true;
            // The field t is 1 for entrust types 0 and 1, and 2 for types 2 and 3.
            HttpHelper.DownloadStringAsync("Order", "Query5902", new
            {
                f3 = UserInfoProvider.User.ID,
                f4 = product.ProductId,
                f5 = dealType,
                f6 = orderCount,
                f16 = entrustPrice,
                f7 = stopWinExchangeRatio,
                f8 = stopLossExchangeRatio,
                f9 = stopWin,
                f10 = stopLoss,
                f13 = lastReceiveTime,
                t = entrustPriceType == 1 || entrustPriceType == 0 ? 1 : 2,
                c = SystemConfig.PlatformName
            }, (s, ev) =>
                {
                    // Clears the in-flight flag first so later revalidation can enable submit
                    // again; each failure path below also re-enables the button directly.
                    ordering = false;
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                        borderSubmit.IsEnabled = true;
                        return;
                    }
                    // The reply body is decoded as UTF-8 and parsed as a JSON result; an empty
                    // body counts as a failure.
                    string strResult = Encoding.UTF8.GetString(ev.Result);
                    if (string.IsNullOrEmpty(strResult))
                    {
                        borderSubmit.IsEnabled = true;
                        PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                        return;
                    }
                    JsonResult result = JsonHelper.DeserializeResult(strResult);
                    if (result != null)
                    {
                        // Success is the string "true"; the button then stays disabled and the
                        // hosting window, if any, is closed. Any other value shows the message
                        // from the result.
                        if (result.Success == "true")
                        {
                            PopupManager.ShowDialog("订单创建成功！", PopupStyle.Success, "成功");
                            if (parentWindow != null)
                            {
                                parentWindow.Close();
                            }
                        }
                        else
                        {
                            borderSubmit.IsEnabled = true;
                            PopupManager.ShowDialog(result.Message, PopupStyle.Warning, "警告");
                        }
                    }
                    else
                    {
                        borderSubmit.IsEnabled = true;
                        PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                    }

                }
                );
        }

    }
}
