/*
 * Shows the signed-in member's account summary and a paged list of cash records in one window. The
 * constructor sets a seven-day default range, hooks the pager, and starts two independent
 * asynchronous requests. `GetAccountInfo` binds a summary object to `grid`, and `GetData` binds a
 * page of `CashReportModel` rows to `dgCash` and updates `pager.PageCount`. `btnQuery` is disabled
 * while a page request is in flight, and each branch of the callback enables it again. The pager's
 * current page and page size are read on every request, so paging and the query button both feed
 * `GetData`.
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
    /// 出入金查询
    /// </summary>
    public partial class CashReport : BaseForm
    {
        /// <summary>
        /// The start date is six days before the end date, so the default range spans seven
        /// calendar days including today. For example, an end date on the 10th gives a start on the
        /// 4th. The pager handler is attached before the first load, and the two requests run
        /// without waiting on each other, so their responses can arrive in either order.
        /// </summary>
        public CashReport()
        {
            InitializeComponent(); 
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
        /// 110 and 45. The arrow shows ▲ when the row is expanded and ▼ when it is collapsed.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var txt = sender as System.Windows.Controls.TextBlock;
            if (txt.Tag.ToString() == "2")
            {
                // The comparison is exact, so any height other than 320 (for example 55, or a
                // different value from the markup) makes the click expand the row to 320.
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
        /// On page 1 the data is reloaded directly. On any other page only `PageIndex` is reset to
        /// 1, so the reload there depends on the pager raising `PageIndexChanged`, which this form
        /// handles by calling `GetData`.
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
            // Disabling the button stops a second query from being started before the callback
            // below enables it again.
            btnQuery.IsEnabled = false; 
            // The date bounds are sent only while `stackDate` is visible; otherwise both are empty
            // strings. `ToShortDateString` is culture-formatted, and the appended times make both
            // days inclusive, from the first second of the start date to the last second of the
            // end date.
            HttpHelper.DownloadStringAsync("Report", "Query6553", new
             {
                 MemberID = UserInfoProvider.User.ID,
                 ProductName = SystemConfig.PlatformName,
                 StartDate = (stackDate.Visibility == System.Windows.Visibility.Visible) ? tpStartDate.Value.ToShortDateString() + " 00:00:00" : "",
                 EndDate = (stackDate.Visibility == System.Windows.Visibility.Visible) ? tpEndDate.Value.ToShortDateString() + " 23:59:59" : "",
                 PageSize = pager.PageSize,
                 PageIndex = pager.PageIndex
             }, (s, e) =>
             {
                 if (HttpHelper.ExceptionOccur(e))
                 {
                     btnQuery.IsEnabled = true;
                     return;
                 }
                 string txtResult = System.Text.Encoding.UTF8.GetString(e.Result);
                 JsonResult jvResult = JsonHelper.DeserializeResult(txtResult, InterfaceType.API);
                 if (jvResult == null)
                 {
                     btnQuery.IsEnabled = true;
                     return;
                 }
                 //查询成功
                 if (jvResult.Success == "true")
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
                     List<CashReportModel> data = new List<CashReportModel>();
                     CashReportModel model;

                     // Concatenating each token with "" turns a missing key into an empty string
                     // instead of a null value, so every model field is a string.
                     foreach (JToken token in jContent)
                     {
                         model = new CashReportModel();
                         model.MoneyNum = token["MoneyNum"] + "";
                         model.Name = token["Name"] + "";
                         model.Account = token["Account"] + "";
                         model.TypeName = token["TypeName"] + "";
                         model.CreateMoney = token["CreateMoney"] + "";
                         model.NowMoney = token["NowMoney"] + "";
                         model.UpdateTime = token["UpdateTime"] + "";
                         data.Add(model);
                     }
                     // Replacing `ItemsSource` discards the previous page's rows.
                     dgCash.ItemsSource = data; 

                     // The page count is a ceiling division. For example, 45 records with a page
                     // size of 20 give 45 % 20 = 5 > 0, so 45 / 20 + 1 = 3 pages; 40 records give
                     // exactly 2, and 0 records give 0.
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
                 // This is also reached when `Success` is not "true". In that case the grid keeps
                 // its previous rows and no message is shown.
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
            // Requests the account summary once, using the same member and platform values as the
            // page query. A transport exception or null `Content` returns silently. A null parse
            // result or a `Success` other than "true" shows the warning dialog.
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

                        // An anonymous object is bound as the grid's data context, so the bindings
                        // resolve these property names. `OrderCount` and `BuyCount` are fixed at
                        // 0, `Type` comes from the signed-in user, not the response, and
                        // `TotalProfit` is read from the "ProfitAndLossMoney" key.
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
