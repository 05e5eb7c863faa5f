/*
 * Keeps one shared UserInfo up to date by polling account data on a background worker. Start
 * creates that worker once and runs a loop that calls GetData and then sleeps for
 * SystemConfig.SleepInterval milliseconds, until cancellation is requested. GetData queries the
 * account, shuts the application down through the dispatcher when the returned status is not "2",
 * and copies the fields into the user as strings. It also works out display colors and a safety
 * level from the warn rates.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using K8S.Common;
using K8S.Model.DataModel;
using Newtonsoft.Json.Linq;

namespace K8S.Model
{
    public class UserInfoProvider
    {
        /// <summary>
        /// One instance is shared by all readers, and the worker thread overwrites its properties
        /// on each pass.
        /// </summary>
        private static UserInfo user = new UserInfo();
        public static UserInfo User { get { return user; } }

        private static BackgroundWorker worker = null;
        private static NameValueCollection paras = new NameValueCollection();

        private static Action quotationHandler;


        public static void Start()
        {
            // The null check makes a second call to Start do nothing, even after the worker's loop
            // has ended.
            if (worker == null)
            {
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = false;
                // Cancellation support lets the loop below end if CancelAsync is called on this
                // worker.
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Cancellation is checked only at the top of each pass, so a stop request waits
                // out the current GetData call and the sleep that follows it.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                GetData();
                System.Threading.Thread.Sleep(SystemConfig.SleepInterval);
            }
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        private static void GetData()
        {
            // The whole pass is inside this try, so a failed download, parse or date conversion
            // ends the pass silently. The loop then retries after the next sleep.
            try
            {
                #region//账户信息
                string res=HttpHelper.DownloadString("User", "Query1911", new { ID = user.ID, PlatformName = SystemConfig.PlatformName });
                JsonResult jr = JsonHelper.DeserializeResult(res, InterfaceType.API);
                // The response is used only when Success is exactly the string "true"; otherwise
                // nothing on the user changes this pass.
                if (jr != null && jr.Success == "true")
                {
                    JToken jsonContent = jr.Content;
                    if (jsonContent != null)
                    {
                        // Any status other than "2", including a missing field (null + "" gives an
                        // empty string), sets ForceToExit and shuts down on the UI thread. Invoke
                        // blocks this worker until that runs, and the fields below are still
                        // copied afterwards.
                        if ((jsonContent["Status"] + "") != "2")
                        {
                            SystemConfig.ForceToExit = true;
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                System.Windows.Application.Current.Shutdown();
                            }));
                        }
                        // Appending "" turns a missing JSON field into an empty string instead of
                        // throwing.
                        User.AccountMoney = jsonContent["AccountMoney"] + "";
                        User.AccountNet = jsonContent["AccountNet"] + "";
                        // Flags arrive as "1" or something else and are stored as the strings
                        // "true" or "false". The next line reads the AllowBulkWare value set here,
                        // so these two lines must stay in this order.
                        User.AllowBulkWare = jsonContent["AllowBulkWare"] + "" == "1" ? "true" : "false";
                        User.BulkWareVisibility = user.AllowBulkWare == "true" ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        User.AllowFlashTrade = jsonContent["AllowFlashTrade"] + "" == "1" ? "true" : "false";
                        User.AllowReverseTrade = jsonContent["AllowReverseTrade"] + "" == "1" ? "true" : "false";
                        User.AllowTwowayTrade = jsonContent["AllowTwowayTrade"] + "" == "1" ? "true" : "false";
                        User.MarketOrderCount = jsonContent["Billing"] + "";
                        User.EntrustOrderCount = jsonContent["DeleCount"] + "";
                        User.EntrustDeadLine = jsonContent["EntrustDeadLine"] + "";
                        User.IsValidTime = jsonContent["IsValidTime"] + "" == "1" ? "true" : "false";
                        // Trading is allowed only when IsAllowTrade is "1" and IsValidTime, which
                        // is set on the line above, is "true".
                        User.AllowTrade = jsonContent["IsAllowTrade"] + "" == "1" && User.IsValidTime == "true" ? "true" : "false";
                        User.LossWarnRate = "(" + jsonContent["LossWarnRate"] + "%)";
                        User.MarginOccupied = jsonContent["MarginMoney"] + "";
                        User.MaxVolume = jsonContent["MaxVolume"] + "";
                        User.MinVolume = jsonContent["MinVolume"] + "";
                        User.ProfitAndLoss = jsonContent["ProLoss"] + "";
                        User.AvailableOccupied = jsonContent["AvailableMoney"] + "";
                        User.ProfitAndLossNet = jsonContent["ProfitAndLossNet"] + "";
                        User.Scale = jsonContent["Scale"] + "";
                        // Convert.ToDateTime throws on an empty or malformed SystemTime, and the
                        // catch then skips every assignment after this line for this pass.
                        User.SystemTime = Convert.ToDateTime(jsonContent["SystemTime"] + "");
                        User.ShowTime = User.SystemTime.ToString("HH:mm:ss");
                        // Zero and positive values share the first color, and only negative values
                        // get the second.
                        if (Converter.ToFloat(User.ProfitAndLossNet, 0) >= 0)
                        {
                            User.NetColor = "#FF450C";
                        }
                        else
                        {
                            User.NetColor = "MediumSpringGreen";
                        }
                        if (Converter.ToFloat(User.ProfitAndLoss, 0) >= 0)
                        {
                            User.ProfitColor = "#FF450C";
                        }
                        else
                        {
                            User.ProfitColor = "MediumSpringGreen";
                        }

                        // The rate is compared against two thresholds from high to low. With
                        // BalanceWarnRate 150 and LiquidationRate 100, a rate of 200 is safe, 120
                        // is a warning and 80 is danger, while zero or below clears the display.
                        float warnRate = Converter.ToFloat(jsonContent["LossWarnRate"] + "", 0);
                        if (warnRate <= 0)
                        {
                            // This clears the "(x%)" text set above, so no rate is shown when
                            // there is no warn rate.
                            User.LossWarnRate = "";
                            User.Security = "--";
                            User.SecurityColor = "Transparent";
                        }
                        else if (warnRate >= Converter.ToFloat(jsonContent["BalanceWarnRate"] + "", 0))
                        {
                            User.Security = "安全";
                            User.SecurityColor = "Green";
                        }
                        else if (warnRate >= Converter.ToFloat(jsonContent["LiquidationRate"] + "", 0))
                        {
                            User.Security = "警告";
                            User.SecurityColor = "Orange";
                        }
                        else
                        {
                            User.Security = "危险";
                            User.SecurityColor = "Red";
                        }
                    }
                }
                #endregion
            }
            catch (Exception) { }
        }
    }
}
