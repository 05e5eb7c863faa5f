/*
 * Order-entry panel for a market order: it lists the buyable products, checks the typed volume and
 * the optional stop-profit and stop-loss offsets against per-user and per-product ranges, and
 * sends a buy or sell request to the "Order" endpoint. Choosing a product sets the range fields
 * and re-runs validation. Every checkbox click and text edit also re-runs validation, which
 * colours each input's border and turns the buy and sell buttons on or off. The shared `ordering`
 * flag links the asynchronous request to validation, so the buttons stay off until the response
 * arrives.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using K8S.Common;
using K8S.Model.DataModel;
using K8S.Base;
using System.Windows.Threading;
using K8S.Controls;
using K8S.Model;


namespace K8S.Orders
{
    /// <summary>
    /// MarketOrder.xaml 的交互逻辑
    /// </summary>
    public partial class MarketOrder : UserControl
    {
        /// <summary>
        /// Reads the user's decimal scale and volume limits, configures the three numeric inputs,
        /// shows the volume range text and fills the product list, which selects the first product
        /// and so triggers the first validation pass.
        /// </summary>
        public MarketOrder()
        {
            InitializeComponent();

            txtTime.DataContext = UserInfoProvider.User;

            scale = Converter.ToInt(UserInfoProvider.User.Scale, 0);
            // The spinners themselves are left unbounded, so the control never clamps a value;
            // range checking happens only in TestNumber against volMin/volMax and the per-product
            // profit and loss bounds.
            numOrderCount.Maximum = numProfit.Maximum = numLoss.Maximum = Decimal.MaxValue;
            numOrderCount.Minimum = numProfit.Minimum = numLoss.Minimum = Decimal.MinValue;
            numOrderCount.DecimalPlaces = numProfit.DecimalPlaces = numLoss.DecimalPlaces = scale;
            // Step size follows the scale, e.g. scale 2 gives 0.01; the same value is kept in
            // `increment`.
            numOrderCount.Increment = numProfit.Increment = numLoss.Increment = increment = GetIncrement(scale);

            volMax = Converter.ToDecimal(UserInfoProvider.User.MaxVolume, 5);
            volMin = Converter.ToDecimal(UserInfoProvider.User.MinVolume, 1);
            numOrderCount.Value = Converter.ToDecimal(UserInfoProvider.User.MinVolume, 1);
            blockVolume.Text = "范围:" + UserInfoProvider.User.MinVolume + "~" + UserInfoProvider.User.MaxVolume;

            BindProducts();
        }

        /// <summary>
        /// Host window that is closed after a successful order; it may be null, in which case the
        /// panel just stays open.
        /// </summary>
        private Base.BaseForm parentWindow;

        public K8S.Base.BaseForm ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        /// <summary>
        /// Range bounds for the two offsets, set in cbProducts_SelectionChanged: profit runs from
        /// the product's ProfitSize up to 50000, and loss runs from -50000 up to the product's
        /// LossSize.
        /// </summary>
        decimal profitMin;
        decimal profitMax;
        decimal lossMin;
        decimal lossMax;

        /// <summary>
        /// User volume limits that the order count must fall within, inclusive on both ends.
        /// </summary>
        decimal volMax;
        decimal volMin;

        /// <summary>
        /// Number of decimal places allowed in every input, also used to format the values sent
        /// with an order.
        /// </summary>
        int scale;
        decimal increment;
        // True while an order request is in flight; validation then leaves the trade buttons off.
        bool ordering;

        /// <summary>
        /// Dark background for a valid input's parent Border and reddish background for an invalid
        /// one.
        /// </summary>
        SolidColorBrush validBrush = new SolidColorBrush(Color.FromArgb(255, 42, 42, 42));
        SolidColorBrush invalidBrush = new SolidColorBrush(Color.FromArgb(255, 159, 71, 71));

        /// <summary>
        /// Only products whose IsBuy flag is the string "true" are offered; the query is deferred,
        /// so Count() and the ComboBox each enumerate ProductInfoProvider.ProductList.
        /// </summary>
        public void BindProducts()
        {
            var products=from p in ProductInfoProvider.ProductList where p.IsBuy=="true" select p;
            cbProducts.ItemsSource = products;
            // Selecting index 0 raises SelectionChanged, which sets the DataContext. With an empty
            // list nothing is selected and validation keeps trading disabled.
            if (products.Count() > 0)
            {
                cbProducts.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selecting a product that is not among the filtered items leaves the combo box without a
        /// valid product; SelectionChanged then ignores the null item.
        /// </summary>
        public void SetSelectedProduct(K8S.Model.DataModel.ProductInfo product)
        {
            if (cbProducts.ItemsSource != null)
            {
                cbProducts.SelectedItem = product;
            }
        }

        /// <summary>
        /// Makes the chosen product the panel's DataContext, which every validation and trade
        /// handler reads, and resets the offset ranges and starting values from that product.
        /// </summary>
        private void cbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProductInfo product = cbProducts.SelectedItem as ProductInfo;
            if (product != null)
            {
                this.DataContext = product;

                profitMin = Converter.ToInt(product.ProfitSize,2);
                profitMax = 50000;
                lossMax = Converter.ToInt(product.LossSize,0);
                lossMin = -50000;

                // Starting values sit on the bounds nearest zero: loss at its maximum (LossSize)
                // and profit at its minimum (ProfitSize), so both are valid as soon as they are
                // enabled.
                numLoss.Value = lossMax;
                numProfit.Value = profitMin;
                // Called directly because setting the same Value again may not raise ValueChanged,
                // and the previous product's validation state must not carry over.
                NumericUpDown_ValueChanged(null, null);

                borderBuy.Focus();
            }
        }

        /// <summary>
        /// Checking stop-loss hides the placeholder border and shows the computed amount text, then
        /// re-validates, because the loss field only counts toward validity while it is checked.
        /// </summary>
        private void cbLoss_Click(object sender, RoutedEventArgs e)
        {
            if (cbLoss.IsChecked == true)
            {
                borderLoss.Visibility = Visibility.Hidden;
                txtLoss.Visibility = Visibility.Visible;
            }
            else
            {
                borderLoss.Visibility = Visibility.Visible;
                txtLoss.Visibility = Visibility.Hidden;
            }
            NumericUpDown_ValueChanged(null, null);
        }

        /// <summary>
        /// Mirror of cbLoss_Click for the stop-profit input.
        /// </summary>
        private void cbProfit_Click(object sender, RoutedEventArgs e)
        {
            if (cbProfit.IsChecked == true)
            {
                borderProfit.Visibility = Visibility.Hidden;
                txtProfit.Visibility = Visibility.Visible;
            }
            else
            {
                borderProfit.Visibility = Visibility.Visible;
                txtProfit.Visibility = Visibility.Hidden;
            }
            NumericUpDown_ValueChanged(null, null);
        }

        /// <summary>
        /// Maps a decimal-place count to the smallest step, e.g. 3 gives 0.001. Any count outside 0
        /// to 10, including negatives, falls back to 1.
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
        /// Validates the raw typed text (ContentText) rather than the control's Value, so input is
        /// checked before the spinner has committed it. Apart from that source, the logic matches
        /// NumericUpDown_ValueChanged; both are driven from TextBox_TextChanged, with this one
        /// running last.
        /// </summary>
        private void NumericUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            ProductInfo product=this.DataContext as ProductInfo;

            // Without a product there is nothing to price, so both buttons are disabled and their
            // error overlays are shown.
            if (product == null)
            {
                borderBuy.IsEnabled = false;
                borderSell.IsEnabled = false;
                borderSellErr.Visibility = Visibility.Visible;
                borderBuyErr.Visibility = Visibility.Visible;
                return;
            }

            bool ret = true;

            // Volume must parse, have at most `scale` decimals and lie within volMin..volMax.
            ret = TestNumber(scale, numOrderCount.ContentText, volMax, volMin);
            if (!ret)
            {
                ((numOrderCount.Parent) as Border).Background = invalidBrush;
            }
            else
            {
                ((numOrderCount.Parent) as Border).Background = validBrush;
            }


            bool retStopLoss = true;
            if (cbLoss.IsChecked == true)
            {
                // Loss offset is only checked while stop-loss is ticked; unticked, retStopLoss
                // stays true and the field is ignored.
                retStopLoss = TestNumber(scale,numLoss.ContentText, lossMax, lossMin);
                if (!retStopLoss)
                {
                    ((numLoss.Parent) as Border).Background = invalidBrush;
                    txtLoss.Text = "";
                }
                else
                {
                    ((numLoss.Parent) as Border).Background = validBrush;

                    if (ret)
                    {
                        if (product != null)
                        {
                            // Shows the money amount as offset × ContractNumber × volume in float,
                            // e.g. -1.5 × 100 × 2 gives -300. It is blanked whenever either the
                            // offset or the volume is invalid.
                            txtLoss.Text = (Converter.ToFloat(numLoss.ContentText) * Converter.ToFloat(product.ContractNumber) * Converter.ToFloat(numOrderCount.ContentText)).ToString();
                        }
                    }
                    else
                    {
                        txtLoss.Text = "";
                    }
                }
            }

            bool retStopProfit = true;
            if (cbProfit.IsChecked == true)
            {
                retStopProfit = TestNumber(scale, numProfit.ContentText, profitMax, profitMin);
                if (!retStopProfit)
                {
                    ((numProfit.Parent) as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                }
                else
                {
                    ((numProfit.Parent) as Border).Background = validBrush;

                    if (ret)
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

            // All enabled fields must be valid and the product must still be buyable for trading
            // to be offered.
            if (!ret || !retStopLoss || !retStopProfit || product.IsBuy != "true")
            {
                borderBuy.IsEnabled = false;
                borderSell.IsEnabled = false;
                borderSellErr.Visibility = Visibility.Visible;
                borderBuyErr.Visibility = Visibility.Visible;
            }
            else
            {
                // Even when the input is valid, the buttons stay off while a request is pending.
                borderBuy.IsEnabled = !ordering;
                borderSell.IsEnabled = !ordering;
                borderSellErr.Visibility = Visibility.Hidden;
                borderBuyErr.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same checks as NumericUpDown_KeyUp, but the range tests use the spinner's committed
        /// Value, while the displayed amounts still read ContentText.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ProductInfo product = this.DataContext as ProductInfo;

            if (product == null)
            {
                borderBuy.IsEnabled = false;
                borderSell.IsEnabled = false;
                borderSellErr.Visibility = Visibility.Visible;
                borderBuyErr.Visibility = Visibility.Visible;
                return;
            }

            bool ret = true;

            // Value.ToString() always has a '.' when the decimal carries trailing scale digits, so
            // the decimal-places test in TestNumber applies to the stored value too.
            ret = TestNumber(scale, numOrderCount.Value.ToString(), volMax, volMin);

            if (!ret)
            {
               
                ((numOrderCount.Parent) as Border).Background = invalidBrush;
            }
            else
            {
                ((numOrderCount.Parent) as Border).Background = validBrush;
            }


            bool retStopLoss = true;
            if (cbLoss.IsChecked == true)
            {
                retStopLoss = TestNumber(scale, numLoss.Value.ToString(), lossMax, lossMin);
                if (!retStopLoss)
                {
                    ((numLoss.Parent) as Border).Background = invalidBrush;
                    txtLoss.Text = "";
                }
                else
                {
                    ((numLoss.Parent) as Border).Background = validBrush;

                    if (ret)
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

            bool retStopProfit = true;
            if (cbProfit.IsChecked == true)
            {
                retStopProfit = TestNumber(scale, numProfit.Value.ToString(), profitMax, profitMin);
                if (!retStopProfit)
                {
                    ((numProfit.Parent) as Border).Background = invalidBrush;
                    txtProfit.Text = "";
                }
                else
                {
                    ((numProfit.Parent) as Border).Background = validBrush;

                    if (ret)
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

            if ( !ret || !retStopLoss || !retStopProfit || product.IsBuy != "true")
            {
                borderBuy.IsEnabled = false;
                borderSell.IsEnabled = false;
                borderSellErr.Visibility = Visibility.Visible;
                borderBuyErr.Visibility = Visibility.Visible;
            }
            else
            {
                borderBuy.IsEnabled = !ordering;
                borderSell.IsEnabled = !ordering;
                borderSellErr.Visibility = Visibility.Hidden;
                borderBuyErr.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns true only when `str` is non-empty, has no more fractional digits than `scale`
        /// and parses to a decimal in min..max inclusive. Any parse exception counts as invalid.
        /// </summary>
        private bool TestNumber(int scale, string str, decimal max, decimal min)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }

            // Only the text after the first '.' is examined. For example, with scale 2, "1.234"
            // fails because it has 3 digits, while "1.23" continues to the range check.
            if (str.Contains("."))
            {
                var strDecimal = str.Substring(str.IndexOf('.') + 1);
                var lenDecimal = strDecimal.Length;
                // A trailing dot such as "5." is rejected.
                if (lenDecimal < 1)
                {
                    return false;
                }

                // With scale 0, a fraction is tolerated only if it is all zeros, so "3.00" passes
                // and is parsed as 3, while "3.01" fails.
                if (scale == 0)
                {
                    foreach (var c in strDecimal.ToCharArray())
                    {
                        if (c != '0')
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (lenDecimal > scale)
                    {
                        return false;
                    }
                }

                decimal retValue;
                try
                {
                   retValue= Decimal.Parse(str);
                   return retValue >= min && retValue <= max;
                }
                catch (Exception)
                {
                    return false;
                }
               
            }
            else
            {
                decimal retValue;
                try
                {
                    retValue = Decimal.Parse(str);
                    return retValue >= min && retValue <= max;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends a buy or sell request for the current product, choosing buy or sell from the
        /// clicked Border's Tag. It does not re-run range validation; it relies on validation
        /// having disabled the buttons for invalid input.
        /// </summary>
        private void Trade_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Focus();

            ProductInfo product = this.DataContext as ProductInfo;

               // The product is re-checked because its buyable flag can differ from when the
               // buttons were enabled.
               if (product==null || product.IsBuy != "true")
                {
                    return;
                }
               string order = (sender as Border).Tag.ToString();
               decimal count = numOrderCount.Value;
               string queryTime = product.LastReceiveTime.ToString("yyyy-MM-dd HH:mm:ss");
               // The stop flags are sent as 1 when the option is ticked and 2 when it is not; the
               // prices are computed and sent either way.
               int stopProfit = cbProfit.IsChecked == true ? 1 : 2;
               int stopLoss = cbLoss.IsChecked == true ? 1 : 2;
               decimal forecastPrice = 0;
               decimal relStopProfitPrice = 0;
               decimal relStopLossPrice = 0;
               int isBuyerClick = 0;

               decimal buyPrice = Converter.ToDecimal(product.Buy,0);
               decimal sellPrice =Converter.ToDecimal( product.Sell,0);
               
               // For a buy, the offsets are added to the buy price. With buy 100, profit 2 and
               // loss -1, that gives 102 and 99. A sell subtracts from the sell price instead, so
               // with sell 100 the same offsets give 98 and 101.
               if (order=="buy")
               {
                   forecastPrice = buyPrice;
                   relStopProfitPrice = buyPrice + numProfit.Value;
                   relStopLossPrice = buyPrice + numLoss.Value;
                   isBuyerClick = 1;
               }
               else if (order=="sell")
               {
                   forecastPrice = sellPrice;
                   relStopProfitPrice = sellPrice - numProfit.Value;
                   relStopLossPrice = sellPrice - numLoss.Value;
                   isBuyerClick = 2;
               }

               // Catches a Tag other than "buy"/"sell" (forecastPrice stays 0) as well as a
               // missing or non-positive quote, and sends nothing.
               if (forecastPrice <= 0)
               {
                   return;
               }

               // Buttons are disabled and `ordering` is set before the request, so a validation
               // pass during the wait cannot re-enable them.
               borderBuy.IsEnabled = false;
               borderSell.IsEnabled = false;
               ordering = true;

               // Decimal values are formatted with "f" plus the scale, e.g. scale 2 turns 1.5 into
               // "1.50". queryTime is the product's last quote time.
               HttpHelper.DownloadStringAsync(
                   "Order",
                   "Query5712",
                   new
                   {
                   ID = UserInfoProvider.User.ID,
                   ProductsId = product.ProductId,
                   isBuyerClick=isBuyerClick,
                   count=count.ToString("f" + scale.ToString()),
                   forecastPrice = forecastPrice.ToString("f" + scale.ToString()),
                   relStopProfitPrice = relStopProfitPrice.ToString("f" + scale.ToString()),
                   relStopLossPrice = relStopLossPrice.ToString("f" + scale.ToString()),
                   stopProfit = stopProfit,
                   stopLoss = stopLoss,
                   queryTime = queryTime,
                   platform = SystemConfig.PlatformName
                  },
                  (s, ev) =>
               {
                   // Cleared first on every outcome. Each failure branch below re-enables both
                   // buttons itself, while success leaves them off and closes the parent window if
                   // one is set.
                   ordering = false;
                   if (HttpHelper.ExceptionOccur(ev))
                   {
                       PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                       borderBuy.IsEnabled = true;
                       borderSell.IsEnabled = true;
                       return;
                   }
                   // The response body is read as UTF-8 and must be non-empty. The API result must
                   // then deserialize with Success equal to "true"; otherwise the server's Message
                   // or a generic failure dialog is shown.
                   string result = Encoding.UTF8.GetString(ev.Result);
                   if (String.IsNullOrEmpty(result))
                   {
                       PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                       borderBuy.IsEnabled = true;
                       borderSell.IsEnabled = true;
                       return;
                   }

                   JsonResult jsonResult = JsonHelper.DeserializeResult(result, InterfaceType.API);
                   if (jsonResult != null)
                   {
                       if (jsonResult.Success == "true")
                       {
                           PopupManager.ShowDialog("订单创建成功！", PopupStyle.Success, "成功");
                           if (parentWindow != null)
                           {
                               parentWindow.Close();
                           }
                       }
                       else
                       {
                           borderBuy.IsEnabled = true;
                           borderSell.IsEnabled = true;
                           PopupManager.ShowDialog(jsonResult.Message, PopupStyle.Warning, "警告");
                       }
                   }
                   else
                   {
                       borderBuy.IsEnabled = true;
                       borderSell.IsEnabled = true;
                       PopupManager.ShowDialog("出现错误，创建订单失败！", PopupStyle.Warning, "警告");
                   }
               });

        }

        /// <summary>
        /// Only the "info" tag is handled: it opens a modal product-detail window for the current
        /// product, centered on the application's main window.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "info")
            {
                ProductInfo product = this.DataContext as ProductInfo;
                if (product == null)
                {
                    return;
                }

                ProductDetail win = new ProductDetail(product.ProductId, product.ProductName) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                win.ShowDialog();
            }
            
        }

        /// <summary>
        /// Runs both validators on each text change; the KeyUp pass runs last, so its check of the
        /// typed text decides the final button state.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NumericUpDown_ValueChanged(null, null);
            NumericUpDown_KeyUp(null, null);
        }


    }
}
