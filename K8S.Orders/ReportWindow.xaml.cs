/*
 * Shows the signed-in member's account summary and a paged order report in one window, with a
 * totals row added at the end of each page. The `orderType` chosen at construction goes to the
 * server with every page request. It also decides whether each row's `OccupyFunds` field holds
 * occupied funds or a current price, and whether that column is summed. The int constructor also
 * relabels or hides grid columns and sets the caption for the two modes. Paging, the query button
 * and the two asynchronous requests work the same way as in the cash report window.
 */
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;


namespace K8S.Orders
{
    /// <summary>
    /// The members take the implicit values `Market` = 0 and `Entrust` = 1. The report code
    /// compares them against a raw int.
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// 即时成交
        /// </summary>
        Market,
        /// <summary>
        /// 挂单成交
        /// </summary>
        Entrust
    }
    /// <summary>
    /// 历史报表
    /// </summary>
    public partial class ReportWindow : BaseForm
    {
        /// <summary>
        /// Defaults to `Entrust` (1). The int constructor overwrites it with any value it is given,
        /// including values outside this enum.
        /// </summary>
        private int orderType = (int)OrderType.Entrust;
        /// <summary>
        /// Keeps `orderType` at `Entrust` and leaves the column headers and `runType` as the markup
        /// defines them. Otherwise it performs the same default date range, pager hookup and two
        /// loads as the other constructor.
        /// </summary>
        public ReportWindow()
        {
            InitializeComponent();
            tpEndDate.Value = DateTime.Now;
            tpStartDate.Value = DateTime.Now.AddDays(-6);
            pager.PageIndexChanged += new PageIndexChangedHandler(pager_PageIndexChanged);

            GetAccountInfo();
            GetData();
        }
        /// <summary>
        /// `orderType` is assigned before `GetData` runs, so the first request already uses the
        /// caller's value.
        /// </summary>
        public ReportWindow(int orderType)
        {
            InitializeComponent();
            this.orderType = orderType;
            // A value of 2 renames the first column headed "占用保证金" to "平仓价". This matches
            // `GetData`, which fills that field from "NowPrice" whenever `orderType` is not
            // `Entrust`.
            if (orderType == 2)//历史订单
            {
                runType.Text = "(历史订单)";
                foreach (var c in dgReport.Columns)
                {
                    if (c.Header.ToString() == "占用保证金")
                    {
                        c.Header = "平仓价";
                        break;
                    }
                }
            }
            else
            {
                // Every value other than 2, including `Entrust` and `Market`, hides the first
                // column headed "平仓时间" and keeps the occupied-funds header.
                runType.Text = "(在手订单)";
                foreach (var c in dgReport.Columns)
                {
                    if (c.Header.ToString() == "平仓时间")
                    {
                        c.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                }
            }
            tpEndDate.Value = DateTime.Now;
            tpStartDate.Value = DateTime.Now.AddDays(-6);
            pager.PageIndexChanged += new PageIndexChangedHandler(pager_PageIndexChanged);

            GetAccountInfo();
            GetData();
        }
        #region PageControl

        void pager_PageIndexChanged(PageParameters pageParameters)
        {
            GetData();
        }

        /// <summary>
        /// A `Tag` of "2" toggles `row2` between 320 and 55; any other `Tag` toggles `row1` between
        /// 110 and 45. The comparison is exact, so any other current height expands the row.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var txt = sender as System.Windows.Controls.TextBlock;
            if (txt.Tag.ToString() == "2")
            {
                if (row2.Height.Value == 320)
                {
                    row2.Height = new System.Windows.GridLength(55);
                    txt.Text = "▼";
                }
                else
                {
                    row2.Height = new System.Windows.GridLength(320);
                    txt.Text = "▲";
                }
            }
            else
            {
                if (row1.Height.Value == 110)
                {
                    row1.Height = new System.Windows.GridLength(45);
                    txt.Text = "▼";
                }
                else
                {
                    row1.Height = new System.Windows.GridLength(110);
                    txt.Text = "▲";
                }
            }
        }

        /// <summary>
        /// On page 1 the data is reloaded here. On any other page only `PageIndex` is reset to 1,
        /// so the reload depends on the pager raising `PageIndexChanged`.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (pager.PageIndex == 1)
            {
                GetData();
            }
            else
            {
                pager.PageIndex = 1;
            }
        }
        #endregion

        #region Method
        //获取查询的数据
        private void GetData()
        {
            // Disabled until the callback finishes. Each early return below enables it again, and
            // so does the final line.
            btnQuery.IsEnabled = false;
            // Unlike the cash report, both date bounds are always sent, with no visibility check.
            // Each is culture-formatted and widened to cover the whole start and end days.
            // `OrderType` is sent as the raw int field.
            HttpHelper.DownloadStringAsync("Report", "Query6552", new
              {
                  MemberID = UserInfoProvider.User.ID,
                  StartDate = tpStartDate.Value.ToShortDateString() + " 00:00:00",
                  EndDate = tpEndDate.Value.ToShortDateString() + " 23:59:59",
                  PageSize = pager.PageSize,
                  PageIndex = pager.PageIndex,
                  OrderType = orderType,
                  ProductName = SystemConfig.PlatformName
              }, (s, e) =>
              {
                  if (HttpHelper.ExceptionOccur(e))
                  {
                      btnQuery.IsEnabled = true;
                      return;
                  }
                  string txtResult = System.Text.Encoding.UTF8.GetString(e.Result);
                  JsonResult jvResult = JsonHelper.DeserializeResult(txtResult, InterfaceType.API);
                  //查询成功
                  if (jvResult != null && jvResult.Success == "true")
                  {
                      if (jvResult.Content == null)
                      {
                          btnQuery.IsEnabled = true;
                          return;
                      }
                      JToken jContent = jvResult.Content["Result"];
                      if (jContent == null)
                      {
                          btnQuery.IsEnabled = true;
                          return;
                      }
                      List<ReportOrderModel> data = new List<ReportOrderModel>();
                      ReportOrderModel model = null;

                      // Missing keys become empty strings. `Deposit` is filled from "ProcessFee"
                      // and `Deal` from "DealName".
                      foreach (JToken token in jContent)
                      {
                          model = new ReportOrderModel();
                          model.OrderNumber = token["OrderNum"] + "";
                          model.OpenTime = token["OpenTime"] + "";
                          model.ProductName = token["ProductName"] + "";
                          model.OrderCount = token["OrderCount"] + "";
                          model.Deal = token["DealName"] + "";
                          model.OpenPrice = token["OpenPrice"] + "";
                          model.Deposit = token["ProcessFee"] + "";
                          // Only `Entrust` (1) reads occupied funds. Every other value, including
                          // 0 and 2, stores "NowPrice" in the same field.
                          if (orderType == (int)OrderType.Entrust)
                          {
                              model.OccupyFunds = token["OccupyFunds"] + "";
                          }
                          else
                          {
                              model.OccupyFunds = token["NowPrice"] + "";
                          }
                          model.Interest = token["Interest"] + "";
                          model.ProfitAndLoss = token["ProfitAndLoss"] + "";
                          model.NetProfit = token["NetProfit"] + "";
                          model.CloseTime = token["CloseTime"] + "";
                          data.Add(model);
                      }
                      // A totals row is appended after the page's rows and shown as the last grid
                      // item. Its count is the number of rows on this page, not `TotalCount`. For
                      // example, 3 rows give "合计：3单". An empty page still gets a row reading
                      // "合计：0单" with zero sums.
                      model = new ReportOrderModel();
                      model.OrderNumber = "合计：" + data.Count + "单";
                      model.Deal = "-";
                      model.ProductName = "-";
                      model.OpenPrice = "-";
                      model.OpenTime = "-";
                      // The sums cover only the current page. Each string field is turned into a
                      // decimal by `Converter.ToDecimal` before being added.
                      var sumOrderCount = 0m;
                      var sumOccupyFunds = 0m;
                      var sumDeposit = 0m;
                      var sumInterest = 0m;
                      var sumProfitAndLoss = 0m;
                      var sumNetProfit = 0m;

                      foreach (var d in data)
                      {
                          sumOrderCount = sumOrderCount + Converter.ToDecimal(d.OrderCount, 0);
                          sumOccupyFunds = sumOccupyFunds + Converter.ToDecimal(d.OccupyFunds, 0);
                          sumDeposit = sumDeposit + Converter.ToDecimal(d.Deposit, 0);
                          sumInterest = sumInterest + Converter.ToDecimal(d.Interest, 0);
                          sumProfitAndLoss = sumProfitAndLoss + Converter.ToDecimal(d.ProfitAndLoss, 0);
                          sumNetProfit = sumNetProfit + Converter.ToDecimal(d.NetProfit, 0);
                      }
                      model.OrderCount = sumOrderCount.ToString();
                      // The column holds prices unless the type is `Entrust`, so it is summed only
                      // for `Entrust`; otherwise the totals row shows "-". The totals row's
                      // `CloseTime` is never set.
                      if (orderType == (int)OrderType.Entrust)
                      {
                          model.OccupyFunds = sumOccupyFunds.ToString();
                      }
                      else
                      {
                          model.OccupyFunds = "-";
                      }

                      model.Deposit = sumDeposit.ToString();
                      model.Interest = sumInterest.ToString();
                      model.ProfitAndLoss = sumProfitAndLoss.ToString();
                      model.NetProfit = sumNetProfit.ToString();
                      data.Add(model);
                      // The totals row is part of `ItemsSource`, so anything that reads the grid's
                      // items sees it as an ordinary `ReportOrderModel`.
                      dgReport.ItemsSource = data;

                      // Ceiling division. For example, 45 records with a page size of 20 give 3
                      // pages, and 40 records give 2. `TotalCount` comes from the server, so the
                      // totals row does not change the page count.
                      int totalCount = Converter.ToInt(jvResult.Content["TotalCount"], 0);
                      if (totalCount % pager.PageSize > 0)
                      {
                          pager.PageCount = totalCount / pager.PageSize + 1;
                      }
                      else
                      {
                          pager.PageCount = totalCount / pager.PageSize;
                      }
                  }
                  // Reached on success and also when the parse result is null or `Success` is not
                  // "true". In those failure cases the grid keeps its previous rows.
                  btnQuery.IsEnabled = true;
              });
        }

        /// <summary>
        /// Clicking this text block closes the window.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
        //获取账户信息
        private void GetAccountInfo()
        {
            // Same summary request as the cash report window. A transport exception or null
            // `Content` returns silently, and a failed parse or a `Success` other than "true"
            // shows the warning dialog.
            HttpHelper.DownloadStringAsync("Report", "Query6551", new
            {
                MemberID = UserInfoProvider.User.ID,
                ProductName = SystemConfig.PlatformName
            }, (s, e) =>
            {
                if (HttpHelper.ExceptionOccur(e))
                {
                    return;
                }
                string txtResult = System.Text.Encoding.UTF8.GetString(e.Result);
                JsonResult jvResult = JsonHelper.DeserializeResult(txtResult, InterfaceType.API);
                if (jvResult != null)
                {
                    //查询成功
                    if (jvResult.Success == "true")
                    {
                        JToken jContent = jvResult.Content;
                        if (jContent == null)
                        {
                            return;
                        }

                        // Bound as the grid's data context by property name. `OrderCount` and
                        // `BuyCount` are fixed at 0, `Type` comes from the signed-in user, and
                        // `TotalProfit` is read from "ProfitAndLossMoney".
                        var vm = new
                        {
                            Account = jContent["Account"] + "",
                            AccountMoney = jContent["AccountMoney"] + "",
                            OpenTime = jContent["OpenTime"] + "",
                            Name = jContent["Name"] + "",
                            Type = UserInfoProvider.User.AccountType,
                            LastLoginTime = jContent["LastLoginTime"] + "",
                            OrderCount = 0,
                            IntoMoney = jContent["IntoMoney"] + "",
                            OutMoney = jContent["OutMoney"] + "",
                            BuyCount = 0,
                            TotalProfit = jContent["ProfitAndLossMoney"] + "",
                            DepositMoney = jContent["DepositMoney"] + "",
                            InterestMoney = jContent["InterestMoney"] + "",
                            BonusMoney = jContent["BonusMoney"] + "",
                            NetAccount = jContent["NetAccount"] + "",
                            ProfitAndLoss = jContent["ProfitAndLoss"] + "",
                            ProcessFee = jContent["ProcessFee"] + "",
                            Interest = jContent["Interest"] + "",
                            NetProfit = jContent["NetProfit"] + "",
                            OccupyFunds = jContent["OccupyFunds"] + "",
                            AvailablePrice = jContent["AvailablePrice"] + "",
                            LossWarnRate = jContent["LossWarnRate"] + ""
                        };
                        grid.DataContext = vm;
                    }
                    else
                    {
                        PopupManager.ShowDialog("获取账户信息失败！", PopupStyle.Warning, "失败");
                    }
                }
                else
                {
                    PopupManager.ShowDialog("获取账户信息失败！", PopupStyle.Warning, "失败");
                }
            });

        }
        #endregion

    }
}
