/*
 * Runs the login window. On construction it reads local SQLite tables for the server lists, the
 * ten most recent saved accounts and the installed version, and fills the account box. Picking or
 * typing a known account fills in its saved password and account type. The login handler picks the
 * demo or real API server list from the type box index and calls the server. On success it either
 * launches the updater or fills the shared UserInfoProvider.User, stores the account, seeds the
 * product cache and starts the data providers, then closes with DialogResult true. Every failure
 * path re-enables the login button and restores its caption.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SQLite;
using K8S.Model;
using K8S.Common;
using K8S.Controls;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using K8S.Model.DataModel;
using System.Net;
using System.Threading;

namespace K8S.Client
{
    /// <summary>
    /// LoginForm.xaml 的交互逻辑
    /// </summary>
    public partial class LoginForm : Window
    {
        /// <summary>
        /// Server lists load first, because the login handler only chooses between lists filled by
        /// LoadServerInfo. A configuration error there shows a message but does not stop the window
        /// from opening.
        /// </summary>
        public LoginForm()
        {
            InitializeComponent();
            LoadServerInfo();
            LoadAccountInfo();
            LoadUpdateLog();
        }
        /// <summary>
        /// Local version read from updatelog. It stays null when the table is empty or the read
        /// fails, and in that case any non-empty server version counts as different.
        /// </summary>
        private string version;
        /// <summary>
        /// Saved accounts bound to cbAccounts. Each entry carries the decrypted password used to
        /// refill txtPwd.
        /// </summary>
        private List<AccountInfo> accountList = new List<AccountInfo>();

        /// <summary>
        /// API servers split by ServerType: 3 goes to the demo list and 2 to the real list. Type 1
        /// goes to lineServerList, which is handed to ReceiverManager as socket endpoints.
        /// </summary>
        private List<ServerInfo> demoApiServerList = new List<ServerInfo>();
        private List<ServerInfo> realApiServerList = new List<ServerInfo>();
        private List<IPEndPoint> lineServerList = new List<IPEndPoint>();

        #region 方法
        /// <summary>
        /// 加载账户信息
        /// </summary>
        private void LoadAccountInfo()
        {
            try
            {
                accountList.Clear();
                // Newest LastLogin first and at most ten rows, so SelectedIndex 0 below is the
                // most recently used account.
                string sql = "select * from accountinfo order by LastLogin desc limit 0,10";
                DataTable dt = SQLiteHelper.GetTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    accountList = new List<AccountInfo>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row is read in its own try, so one bad row is skipped without
                        // losing the others.
                        try
                        {
                            AccountInfo model = new AccountInfo()
                            {
                                Account = dr["Account"] + "",
                                LastLoginTime = dr["LastLogin"] + "",
                                AccountType = dr["AccountType"].ToInt(1),
                                AccessToken = dr["AccessToken"] + "",
                            };
                            // AccountType is later used directly as cbType.SelectedIndex, so
                            // values outside 0..1 are forced to 1. ToInt is also given 1 for
                            // unreadable values.
                            if (model.AccountType > 1 || model.AccountType < 0)
                            {
                                model.AccountType = 1;
                            }
                            // The key is LastLogin from its seventh character on. For the
                            // 14-character yyyyMMddHHmmss stamp this form writes, that is the last
                            // eight characters, day through seconds. A stamp shorter than six
                            // characters throws, and the row is skipped.
                            model.Pwd = EncryptHelper.Unprotect(dr["Token"] + "", model.LastLoginTime.Substring(6));
                            accountList.Add(model);
                        }
                        catch { }
                    }
                }
                // The list is bound even when no rows were read; only a non-empty list gets a
                // selection.
                cbAccounts.ItemsSource = accountList;
                if (accountList.Count > 0)
                {
                    cbAccounts.SelectedIndex = 0;
                }
            }
            catch { }
        }

        /// <summary>
        /// 加载版本号
        /// </summary>
        private void LoadUpdateLog()
        {
            try
            {
                // Only the first row is read, and the query has no ordering, so with several rows
                // which version is used is not fixed.
                string sql = "select Version from updatelog limit 1;";
                DataTable dt = SQLiteHelper.GetTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    version = dt.Rows[0]["Version"] + "";
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tag selects the action, and any tag other than the four handled ones opens
            // registration. A TextBlock without a Tag throws here.
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "close")//close
            {
                // Shuts down the whole application, not just this window.
                App.Current.Shutdown();
            }
            else if (tag == "min")
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else if (tag == "2")
            {
                PopupManager.ShowDialog("请联系客服修改密码！", PopupStyle.Information, "提示");
            }
            else if (tag == "3")
            {
                System.Diagnostics.Process.Start("tencent://message/?Menu=yes&uin=100000001&Service=58&SigT=YOUR_SIGT&SigU=YOUR_SIGU");
            }
            else
            {
                RegistWindow regist = new RegistWindow();
                // Setting DialogResult closes this dialog before the registration window is shown
                // non-modally.
                this.DialogResult = false;
                regist.Show();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove only works while the left button is down; the catch absorbs any
                // exception it raises.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch
            {
            }
        }

        private void comboBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change first clears the password and remember flag. The saved password
            // therefore appears only while the text exactly matches a stored account, and an empty
            // or blank box leaves the fields cleared.
            this.chkRem.IsChecked = false;
            this.txtPwd.Password = "";
            if (accountList != null)
            {
                if (cbAccounts.Text.Trim() == "")
                {
                    return;
                }
                foreach (var item in accountList)
                {
                    // Matching is exact and case-sensitive, with only the typed text trimmed. On a
                    // match the risk-notice box is unchecked, so it must be ticked again whenever
                    // the notice is shown.
                    if (cbAccounts.Text.Trim() == item.Account)
                    {
                        this.txtPwd.Password = item.Pwd;
                        this.chkRem.IsChecked = true;
                        this.chkRead.IsChecked = false;
                        cbType.SelectedIndex = item.AccountType;
                        break;
                    }
                }
            }
        }

        private void cbAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the text handler, this one does not clear the password. A password already in
            // the box stays when the current text matches no saved account.
            this.chkRem.IsChecked = false;
            foreach (var item in accountList)
            {
                if (cbAccounts.Text.Trim() == item.Account)
                {
                    this.txtPwd.Password = item.Pwd;
                    this.chkRem.IsChecked = true;
                    this.chkRead.IsChecked = false;
                    cbType.SelectedIndex = item.AccountType;
                    break;
                }
            }
        }

        /// <summary>
        /// Hover feedback: the border dims to 70% opacity, and Border_MouseLeave restores it.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Opacity = 0.7;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Opacity = 1;
        }

        /// <summary>
        /// Login handler, also called from txtPwd_KeyDown with null arguments, which it never
        /// reads.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string account = cbAccounts.Text.Trim();
            if (account == "")
            {
                PopupManager.ShowDialog("账户不能为空！", PopupStyle.Information, "警告");
                return;
            }
            string pwd = txtPwd.Password.Trim();
            if (pwd == "")
            {
                PopupManager.ShowDialog("密码不能为空！", PopupStyle.Information, "警告");
                return;
            }
            // The risk notice has to be accepted only while borderWarn is visible.
            if (borderWarn.Visibility == System.Windows.Visibility.Visible)
            {
                if (this.chkRead.IsChecked != true)
                {
                    PopupManager.ShowDialog("请阅读风险告知书！", PopupStyle.Information, "警告");
                    return;
                }
            }

            // Index 1 selects the real server list and any other index the demo list. SetUrl is
            // called after ServerList is assigned so that it works on the chosen list.
            int accountType = cbType.SelectedIndex;
            if (accountType == 1)
            {
                HttpHelper.ServerList = realApiServerList;
            }
            else
            {
                HttpHelper.ServerList = demoApiServerList;
            }
            HttpHelper.SetUrl();

            // The button stays disabled until the callback finishes; each failure branch below
            // restores it and its caption.
            this.borderLogin.IsEnabled = false;
            this.txtLogin.Text = "登  录  中 ......";
            // Only the EncryptTwice form of the password is sent; the plain pwd is kept for
            // user.Pwd and for local saving. The lambda runs when the request completes.
            HttpHelper.DownloadStringAsync("User", "Query1001", new { Account = account, Pwd = MD5EncryptHelper.EncryptTwice(pwd), SourceType = SystemConfig.PlatformName }, (s, ev) =>
            {
                // Transport errors stop here and leave the saved account unchanged.
                if (HttpHelper.ExceptionOccur(ev))
                {
                    PopupManager.ShowDialog("登录失败，出现错误！", PopupStyle.Information, "警告");
                    this.borderLogin.IsEnabled = true;
                    this.txtLogin.Text = "登  录";
                    return;
                }
                try
                {
                    string result = Encoding.UTF8.GetString(ev.Result);
                    JsonResult jsonResult = JsonHelper.DeserializeResult(result, InterfaceType.API);
                    if (jsonResult != null)
                    {
                        if (jsonResult.Success == "true")
                        {
                            JToken content = jsonResult.Content;
                            //检测更新
                            if (content != null)
                            {
                                // The server version is trimmed and lower-cased before it is
                                // compared with the local string.
                                string lastVersion = (content["Version"] + "").Trim().ToLower();
                                if (lastVersion != "" && lastVersion != version)
                                {
                                    try
                                    {
                                        // Query1002 is sent with no callback. After a one-second
                                        // pause the updater is started from the working directory
                                        // and the app shuts down, so login never completes on this
                                        // path.
                                        HttpHelper.DownloadStringAsync("User", "Query1002", new { UserID = Converter.ToInt(content["ID"], 0), SourceType = SystemConfig.PlatformName }, null);
                                        Thread.Sleep(1000);
                                        System.Diagnostics.Process.Start(Environment.CurrentDirectory + "/K8S.Update.exe");
                                        App.Current.Shutdown();
                                        return;
                                    }
                                    catch (Exception)
                                    {
                                        // If the updater cannot be started, this message is shown
                                        // and execution falls through to the normal login below.
                                        MessageBox.Show("检测到新版本，但启动更新程序失败，请联系软件商或重装软件！");
                                        this.borderLogin.IsEnabled = true;
                                        this.txtLogin.Text = "登  录";
                                    }
                                }
                                // A missing, non-numeric or non-positive ID rejects the login;
                                // ToInt is given 0 as its fallback.
                                int userID = Converter.ToInt(content["ID"], 0);
                                if (userID <= 0)
                                {
                                    this.borderLogin.IsEnabled = true;
                                    this.txtLogin.Text = "登  录";
                                    PopupManager.ShowDialog("登录信息有误！", PopupStyle.Information, "警告");
                                    return;
                                }
                                // Fields are written into the shared UserInfoProvider.User
                                // instance, not a new object.
                                UserInfo user = UserInfoProvider.User;
                                user.Account = content["Account"] + "";
                                user.AllowTrade = content["IsAllowTrade"] + "";
                                user.Name = content["Name"] + "";
                                user.Token = content["Token"] + "";
                                user.ID = userID;
                                user.Pwd = pwd;
                                // Stored as a label: index 1 gives 实盘 and any other index gives
                                // 模拟.
                                user.AccountType = accountType == 1 ? "实盘" : "模拟";
                                JToken systemPar = content["SystemPar"];
                                if (systemPar != null)
                                {
                                    // Each switch becomes the string true or false. Only an exact
                                    // 1 enables it, so a missing key reads as false.
                                    user.EnableAnalysis = systemPar["Market_Open"] + "" == "1" ? "true" : "false";
                                    user.EnableVideo = systemPar["Finance_Open"] + "" == "1" ? "true" : "false";
                                    user.FinanceUrl = systemPar["Finance_Url"] + "";
                                    user.EnableNews = systemPar["News_Open"] + "" == "1" ? "true" : "false";
                                    user.EnableQQ = systemPar["QQ_Open"] + "" == "1" ? "true" : "false";
                                    user.QQType = systemPar["QQ_Type"] + "";
                                    user.QQNum = systemPar["QQ_Number"] + "";
                                    user.EnableTel = systemPar["Account_Telephone_Open"] + "" == "1" ? "true" : "false";
                                    user.Telephone = systemPar["Account_Telephone"] + "";
                                    user.EnableWeb = systemPar["Account_Home_Open"] + "" == "1" ? "true" : "false";
                                    user.WebSite = systemPar["URL"] + "";
                                    user.CashUrl = systemPar["InorOutGoldUrl"] + "";
                                    user.ShortName = systemPar["Institutions_Abbreviation"] + "";
                                    user.EnableReport = systemPar["Report_Open"] + "" == "1" ? "true" : "false";
                                }
                                // With remember checked, the password is stored through
                                // EncryptHelper.Protect. Otherwise an empty token is saved, which
                                // erases any stored password but still updates LastLogin and
                                // AccountType. Both branches use the yyyyMMddHHmmss stamp that
                                // LoadAccountInfo later slices.
                                if (chkRem.IsChecked == true)//保存账户信息，密码加密
                                {
                                    var time = DateTime.Now.ToString("yyyyMMddHHmmss");
                                    pwd = EncryptHelper.Protect(pwd);
                                    SaveAccountInfo(account, pwd, time, accountType + "", true);
                                }
                                else
                                {
                                    SaveAccountInfo(account, "", DateTime.Now.ToString("yyyyMMddHHmmss"), accountType + "", true);
                                }

                                // TableName is a comma-separated list of product codes. Without
                                // it, login is refused even though the user data has been filled
                                // and the account saved.
                                string tableName = content["TableName"] + "";
                                if (!string.IsNullOrEmpty(tableName))
                                {
                                    var productCodes = tableName.Split(',');
                                    if (productCodes != null && productCodes.Length > 0)
                                    {
                                        // The product cache is seeded before the providers start.
                                        // The data-server flag then follows ReceiverManager's
                                        // ServerDisconnected events, and setting DialogResult true
                                        // closes the window as a successful login.
                                        InitializeProducts(productCodes);
                                        UserInfoProvider.Start();
                                        ProductInfoProvider.Start();
                                        KLineDataProvider.Start();
                                        Common.SocketBase.Receiver.ReceiverManager.ServerDisconnected += connected => SystemConfig.DataServerConnected = connected;
                                        HeartBeat.Start();
                                        this.DialogResult = true;
                                    }
                                    else
                                    {
                                        PopupManager.ShowDialog("未获取到产品列表！", PopupStyle.Information, "警告");
                                        this.borderLogin.IsEnabled = true;
                                        this.txtLogin.Text = "登  录";
                                    }
                                }
                                else
                                {
                                    PopupManager.ShowDialog("未获取到产品列表！", PopupStyle.Information, "警告");
                                    this.borderLogin.IsEnabled = true;
                                    this.txtLogin.Text = "登  录";
                                }
                            }
                            else
                            {
                                // A success reply with no Content is treated as a failure.
                                this.borderLogin.IsEnabled = true;
                                this.txtLogin.Text = "登  录";
                                PopupManager.ShowDialog(jsonResult.Message, PopupStyle.Information, "警告");
                                // Failed logins pass success false, so an unknown account is not
                                // inserted and a known one has its saved password cleared.
                                SaveAccountInfo(account, "", DateTime.Now.ToString("yyyyMMddHHmmss"), accountType + "", false);
                            }

                        }
                        else
                        {
                            this.borderLogin.IsEnabled = true;
                            this.txtLogin.Text = "登  录";
                            PopupManager.ShowDialog(jsonResult.Message, PopupStyle.Information, "警告");
                            SaveAccountInfo(account, "", DateTime.Now.ToString("yyyyMMddHHmmss"), accountType + "", false);
                        }
                    }
                    else
                    {
                        this.borderLogin.IsEnabled = true;
                        this.txtLogin.Text = "登  录";
                        PopupManager.ShowDialog("登录失败，出现错误！", PopupStyle.Information, "警告");
                        SaveAccountInfo(account, "", DateTime.Now.ToString("yyyyMMddHHmmss"), accountType + "", false);
                    }
                }
                catch
                {
                    // Any exception while parsing or applying the reply ends here. Anything
                    // already written to User or the database before the throw stays as it is.
                    this.borderLogin.IsEnabled = true;
                    this.txtLogin.Text = "登  录";
                    PopupManager.ShowDialog("登录失败！", PopupStyle.Information, "警告");
                }
            });
        }

        /// <summary>
        /// Upsert keyed on Account: it inserts only when no row exists and success is true, and
        /// otherwise updates. Example: a failed login for an account with no row runs the update,
        /// which matches zero rows and stores nothing.
        /// </summary>
        private void SaveAccountInfo(string account, string pwd, string time, string accountType, bool success)
        {
            string sql = "select count(*) from accountinfo where Account=@Account";
            object count = SQLiteHelper.ExecuteScalar(sql, new SQLiteParameter[] { new SQLiteParameter("@Account", account) });
            // count + "" turns the scalar into text so that a count of 0 compares equal to "0". A
            // null scalar gives an empty string and takes the update path.
            if (count + "" == "0" && success != false)
            {
                sql = "insert into accountinfo (Account,Token,LastLogin,AccountType) values (@Account,@Token,@LastLogin,@AccountType)";
            }
            else
            {
                sql = "update accountinfo set Account=@Account,Token=@Token,LastLogin=@LastLogin,AccountType=@AccountType where account=@Account";
            }
            // accountType arrives as text and is converted back to an integer, with 0 as the
            // fallback if it does not parse.
            SQLiteHelper.ExecuteNonQuery(sql, new SQLiteParameter[]
            {
                new SQLiteParameter("@Account", account),
                new SQLiteParameter("@Token", pwd),
                new SQLiteParameter("@LastLogin", time),
                new SQLiteParameter("@AccountType", Converter.ToInt(accountType, 0))
            });
        }

        /// <summary>
        /// 加载服务器
        /// </summary>
        private void LoadServerInfo()
        {
            // All three lists are cleared first, because F11 calls this method again after the
            // config window closes.
            demoApiServerList.Clear();
            realApiServerList.Clear();
            lineServerList.Clear();
            // order by random() shuffles the rows, so the order within each list differs between
            // loads.
            string sql = "select * from apiserver order by random();";
            DataTable dt = SQLiteHelper.GetTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    switch (dr["ServerType"] + "")
                    {
                        case "1":
                            // Type 1 rows become IPEndPoints. IPAddress.Parse throws on a
                            // malformed IP, and nothing in this method catches it.
                            IPEndPoint lineServerIPEndpoint = new IPEndPoint(IPAddress.Parse((dr["IP"] + "").Trim()), dr["Port"].ToInt(0));
                            lineServerList.Add(lineServerIPEndpoint);
                            break;
                        case "2":
                            ServerInfo real = new ServerInfo();
                            real.IP = dr["IP"] + "";
                            real.Port = dr["Port"].ToInt(0);
                            real.Name = dr["Name"] + "";
                            realApiServerList.Add(real);
                            break;
                        case "3":
                            ServerInfo demo = new ServerInfo();
                            demo.IP = dr["IP"] + "";
                            demo.Port = dr["Port"].ToInt(0);
                            demo.Name = dr["Name"] + "";
                            demoApiServerList.Add(demo);
                            break;
                    }
                }
            }
            // If any of the three lists is empty, the message is shown and SetServerList is not
            // called. The two API lists are still left as loaded.
            if (demoApiServerList.Count < 1 || realApiServerList.Count < 1 || lineServerList.Count < 1)
            {
                MessageBox.Show("服务器配置错误，请联系软件服务商！");
                return;
            }
            Common.SocketBase.Receiver.ReceiverManager.SetServerList(lineServerList);
        }

        #region 初始化
        /// <summary>
        /// 初始化产品代码
        /// </summary>
        /// <param name="productCodes"></param>
        private void InitializeProducts(string[] productCodes)
        {
            // Codes are upper-cased and trimmed before being used as keys, and empty entries from
            // a trailing comma are skipped. Duplicates are added only once, so "A, a ,B" yields
            // the keys A and B.
            foreach (var code in productCodes)
            {
                if (!string.IsNullOrEmpty(code))
                {
                    string key = code.ToUpper().Trim();
                    if (!KLineDataProvider.Cache.ContainsKey(key))
                    {
                        KLineDataProvider.Cache.Add(key, new Product(key));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 显示风险告知书
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Run_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opened modally and centred on this window; reading it does not tick chkRead.
            WarnNote note = new WarnNote();
            note.Owner = this;
            note.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            note.ShowDialog();
        }
        /// <summary>
        /// 预览txtPwd回车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box runs the same login as clicking the button.
            if (e.Key == Key.Return)
            {
                Border_MouseLeftButtonDown(null, null);
            }
        }
        /// <summary>
        /// 窗体预览F11键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F11 opens the configuration window modally, then re-reads the apiserver table once
            // it closes.
            if (e.Key == Key.F11)
            {
                ConfigWindow win = new ConfigWindow();
                win.Owner = this;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
                LoadServerInfo();
            }
        }

    }
}
