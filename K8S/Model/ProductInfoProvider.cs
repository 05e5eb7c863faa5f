/*
 * Keeps a shared list of tradable products and refreshes it on a background loop that polls the
 * product query and rebuilds each entry's display fields. Each pass downloads the product list and
 * matches entries to the existing ProductInfo objects by ID. Matched entries are updated in place
 * on the worker thread. Unknown IDs produce new objects, which are added to the list through the
 * application dispatcher. Prices come from KLineDataProvider's per-product bars, scaled by BaseNum
 * and formatted to the product's Scale. Start must run once before the list fills, and
 * GetProductById reads whatever the last pass left.
 */
using System;
using System.ComponentModel;
using System.Linq;
using K8S.Model.DataModel;
using System.Collections.ObjectModel;
using System.Threading;
using K8S.Common;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using System.Windows;

namespace K8S.Model
{
    public static class ProductInfoProvider
    {
        /// <summary>
        /// Shared by the worker and callers of GetProductById; entries are only appended, never
        /// removed, so a product dropped from the response stays listed with its last values.
        /// </summary>
        public static ObservableCollection<ProductInfo> ProductList = new ObservableCollection<ProductInfo>();
        /// <summary>
        /// One worker for the whole class; Start and worker_DoWork both go through this instance.
        /// </summary>
        private static readonly BackgroundWorker worker = new BackgroundWorker();

        //上涨
        private static Brush posBrush = new SolidColorBrush(Color.FromRgb(255, 69, 0));
        //下跌
        private static Brush nagBrush = new SolidColorBrush(Color.FromRgb(1, 250, 154));
        //下跌
        private static Brush nagBgBrush = new SolidColorBrush(Color.FromRgb(56, 178, 67));

        public static void Start()
        {
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += worker_DoWork;

            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so this
            // check keeps a repeated Start from throwing.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs until a cancellation request is seen at the top of the loop, so stopping can
            // wait up to one GetData call plus one sleep.
            while (true)
            {
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                GetData();

                Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        /// <summary>
        /// 获取商品数据
        /// </summary>
        private static void GetData()
        {
            // Any null result, a result whose Success is not the string "true", or empty Content
            // skips the whole pass and leaves the list unchanged.
            string res = HttpHelper.DownloadString("Product", "Query4906");
            JsonResult jr = JsonHelper.DeserializeResult(res, InterfaceType.API);
            if (jr != null && jr.Success == "true")
            {
                JToken rJToken = jr.Content;
                if (rJToken != null)
                {
                    foreach (JToken jt in rJToken)
                    {
                        bool exists = false;

                        foreach (ProductInfo pInfo in ProductList)
                        {
                            // Concatenating with "" turns the token into its text, and a missing
                            // key into an empty string, so IDs compare as plain strings.
                            if (jt["ID"] + "" == pInfo.ProductId)
                            {
                                pInfo.Scale = Converter.ToInt(jt["Scale"] + "", 2);
                                pInfo.ProductName = jt["ProductName"] + "";
                                pInfo.TableName = (jt["TableName"] + "").Trim().ToUpper();
                                pInfo.ContractNumber = Converter.ToFloat(jt["Contract"] + "", 0);
                                pInfo.BaseNum = Converter.ToFloat(jt["BaseNum"] + "", 0);
                                pInfo.Fixedly = Converter.ToFloat(jt["Fixedly"] + "", 0);
                                // Tradable only when the user's AllowTrade is "true" and the
                                // product's IsAllowOpenTrade is "1"; anything else gives "false".
                                pInfo.IsBuy = (UserInfoProvider.User.AllowTrade == "true" && (jt["IsAllowOpenTrade"] + "") == "1") ? "true" : "false";
                                // Visibility is the inverse of IsBuy: Collapsed when tradable,
                                // Visible when not.
                                pInfo.Visibility = (pInfo.IsBuy == "true") ? Visibility.Collapsed : Visibility.Visible;
                                pInfo.ToolTip = (pInfo.IsBuy == "true") ? "产品可交易" : "产品不可交易";
                                pInfo.Brush = (pInfo.IsBuy == "true") ? StaticResources.EnableBrush : StaticResources.DisableBrush;

                                pInfo.ProfitSize = (jt["ProfitSize"] + "");
                                // The loss size is stored with a leading minus sign added to the
                                // text as received.
                                pInfo.LossSize = "-" + (jt["LossSize"] + "");
                                pInfo.EntrustSize = (jt["EntrustSize"] + "");
                                pInfo.IsSell = (UserInfoProvider.User.AllowTrade == "true" && (jt["IsAllowCloseTrade"] + "") == "1") ? "true" : "false";

                                //单独处理开放、平仓行情数据
                                Product p = KLineDataProvider.GetProductByCode(pInfo.TableName);
                                // The bar lookup uses the trimmed, upper-cased TableName; when no
                                // product is found, all price fields keep their values from
                                // earlier passes.
                                if (p != null)
                                {
                                    pInfo.LastReceiveTime = p.ProductM1.Date;
                                    pInfo.LastClose = p.ProductM1.LastClose;

                                    //计算买卖价格
                                    double tmpPrice = Math.Round(p.ProductM1.Close * pInfo.BaseNum, pInfo.Scale);
                                    // Sell still holds the previous pass's price here, so this
                                    // compares the new quote, rounded to Scale as Sell is, with
                                    // the old one; an empty or unparsable Sell counts as 0.
                                    if (tmpPrice > Converter.ToDouble(pInfo.Sell, 0))
                                    {
                                        // A rise paints trade colour and background with the same
                                        // rising brush.
                                        pInfo.ColorTrade = posBrush;
                                        pInfo.Arrow = "↗";
                                        pInfo.ColorBg = posBrush;
                                    }
                                    else if (tmpPrice < Converter.ToDouble(pInfo.Sell, 0))
                                    {
                                        pInfo.ColorTrade = nagBrush;
                                        pInfo.Arrow = "↘";
                                        pInfo.ColorBg = nagBgBrush;
                                    }
                                    // When the new and old prices are equal, neither branch runs
                                    // and the arrow and colours stay as they were. Sell is the
                                    // rounded scaled close, and Buy adds the fixed spread. For
                                    // example, Close 1200.456, BaseNum 1, Scale 2 and Fixedly 0.5
                                    // give Sell "1200.46" and Buy "1200.96".
                                    pInfo.Sell = tmpPrice.ToString("f" + pInfo.Scale);
                                    pInfo.Buy = (tmpPrice + pInfo.Fixedly).ToString("f" + pInfo.Scale);
                                    // Change is measured against the previous close at the same
                                    // scale. With LastClose 1190, the example gives 10.46.
                                    tmpPrice = tmpPrice - p.ProductM1.LastClose * pInfo.BaseNum;
                                    pInfo.Change = tmpPrice.ToString("f" + pInfo.Scale);
                                    // The example gives 10.46 * 100 / 1190 = 0.87899…, shown as
                                    // "0.88%". A zero LastClose or BaseNum makes this double
                                    // division produce infinity or NaN rather than throwing.
                                    pInfo.ChangeRate = (tmpPrice * 100 / (p.ProductM1.LastClose * pInfo.BaseNum)).ToString("f" + pInfo.Scale) + "%";
                                    // Zero change counts as a rise for colouring.
                                    if (tmpPrice >= 0)
                                    {
                                        pInfo.ColorChange = posBrush;
                                    }
                                    else
                                    {
                                        pInfo.ColorChange = nagBrush;
                                    }
                                    // Splits the formatted price into whole and fractional parts,
                                    // e.g. "1200.96" into "1200" and ".96". With Scale 0, or a
                                    // culture whose decimal separator is not '.', there is no
                                    // single dot, and the parts keep their old values.
                                    string[] tmp = pInfo.Buy.Split(new Char[] { '.' });
                                    if (tmp != null && tmp.Length == 2)
                                    {
                                        pInfo.BuyInt = tmp[0];
                                        pInfo.BuyFloat = "." + tmp[1];
                                    }

                                    tmp = pInfo.Sell.Split(new Char[] { '.' });
                                    if (tmp != null && tmp.Length == 2)
                                    {
                                        pInfo.SellInt = tmp[0];
                                        pInfo.SellFloat = "." + tmp[1];
                                    }

                                    // The high and low come from the ProductD1 bar, not ProductM1,
                                    // and are scaled the same way as the quote.
                                    pInfo.High = (p.ProductD1.High * pInfo.BaseNum).ToString("f" + pInfo.Scale);
                                    pInfo.Low = (p.ProductD1.Low * pInfo.BaseNum).ToString("f" + pInfo.Scale);
                                }
                                // Stops at the first list entry with this ID, so only one entry is
                                // ever updated per response item.
                                exists = true;
                                break;
                            }
                        }
                        // New entries are fully built on the worker thread before being handed to
                        // the dispatcher.
                        if (!exists)
                        {
                            ProductInfo pInfo = new ProductInfo();
                            pInfo.ProductId = jt["ID"] + "";
                            pInfo.Scale = Converter.ToInt(jt["Scale"] + "", 2);
                            pInfo.ProductName = jt["ProductName"] + "";
                            pInfo.TableName = (jt["TableName"] + "").Trim().ToUpper();
                            pInfo.ContractNumber = Converter.ToFloat(jt["Contract"] + "", 0);
                            pInfo.BaseNum = Converter.ToFloat(jt["BaseNum"] + "", 0);
                            pInfo.Fixedly = Converter.ToFloat(jt["Fixedly"] + "", 0);
                            pInfo.IsBuy = (UserInfoProvider.User.AllowTrade == "true" && (jt["IsAllowOpenTrade"] + "") == "1") ? "true" : "false";
                            pInfo.Visibility = (pInfo.IsBuy == "true") ? Visibility.Collapsed : Visibility.Visible;
                            pInfo.ToolTip = (pInfo.IsBuy == "true") ? "产品可交易" : "产品不可交易";
                            pInfo.Brush = (pInfo.IsBuy == "true") ? StaticResources.EnableBrush : StaticResources.DisableBrush;
                            // A new entry starts with the rising arrow and, when a quote exists,
                            // the rising trade colour, because there is no previous price to
                            // compare.
                            pInfo.Arrow = "↗";

                            //单独添加开放、平仓行情数据
                            Product p = KLineDataProvider.GetProductByCode(pInfo.TableName);
                            // When no bar is found, the new entry is added without prices, and
                            // without ProfitSize, LossSize and EntrustSize, which only the update
                            // path sets unconditionally.
                            if (p != null)
                            {
                                pInfo.LastClose = p.ProductM1.LastClose;
                                pInfo.LastReceiveTime = p.ProductM1.Date;
                                //计算买卖价格
                                double tmpPrice = p.ProductM1.Close * pInfo.BaseNum;
                                // Here tmpPrice is not rounded first, so only the "f" formatting
                                // rounds it. The next pass compares against this formatted Sell.
                                pInfo.ColorTrade = posBrush;
                                pInfo.Sell = tmpPrice.ToString("f" + pInfo.Scale);
                                pInfo.Buy = (tmpPrice + pInfo.Fixedly).ToString("f" + pInfo.Scale);
                                tmpPrice = tmpPrice - p.ProductM1.LastClose * pInfo.BaseNum;
                                pInfo.Change = tmpPrice.ToString("f" + pInfo.Scale);
                                pInfo.ProfitSize = (jt["ProfitSize"] + "");
                                pInfo.LossSize = "-" + (jt["LossSize"] + "");
                                pInfo.EntrustSize = (jt["EntrustSize"] + "");
                                pInfo.ChangeRate = (tmpPrice * 100 / (p.ProductM1.LastClose * pInfo.BaseNum)).ToString("f" + pInfo.Scale) + "%";
                                // Both branches set the same background brush, so only ColorChange
                                // depends on the sign here.
                                if (tmpPrice >= 0)
                                {
                                    pInfo.ColorChange = posBrush;
                                    pInfo.ColorBg = nagBgBrush;
                                }
                                else
                                {
                                    pInfo.ColorChange = nagBrush;
                                    pInfo.ColorBg = nagBgBrush;
                                }
                                string[] tmp = pInfo.Buy.Split(new Char[] { '.' });
                                if (tmp != null && tmp.Length == 2)
                                {
                                    pInfo.BuyInt = tmp[0];
                                    pInfo.BuyFloat = "." + tmp[1];
                                }

                                tmp = pInfo.Sell.Split(new Char[] { '.' });
                                if (tmp != null && tmp.Length == 2)
                                {
                                    pInfo.SellInt = tmp[0];
                                    pInfo.SellFloat = "." + tmp[1];
                                }

                                pInfo.High = (p.ProductD1.High * pInfo.BaseNum).ToString("f" + pInfo.Scale);
                                pInfo.Low = (p.ProductD1.Low * pInfo.BaseNum).ToString("f" + pInfo.Scale);
                            }
                            // Invoke runs the add on the application's dispatcher thread and
                            // blocks the worker until it completes, so the next response item is
                            // matched against a list that already includes this one.
                            Application.Current.Dispatcher.Invoke(
                                   new Action(
                                           () =>
                                           {
                                               ProductList.Add(pInfo);
                                           }
                                   )
                              );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据商品I获取商品信息，用于在买入卖出时重确定商品行情
        /// </summary>
        public static ProductInfo GetProductById(string productId)
        {
            // Returns the first entry whose ProductId matches exactly, or null when none does.
            return ProductList.Where(pt => pt.ProductId == productId).FirstOrDefault();
        }
    }
}
