/*
 * Runs a registration window. The constructor loads one server address from the local SQLite
 * apiserver table. The register button checks the inputs in a fixed order and sends a valid form
 * to the server's User/Query1000 call through HttpHelper. A successful reply with content saves
 * the returned account and a protected copy of the password to the accountinfo table, closes this
 * window and chains the success, login and setup dialogs. Several caption text blocks share one
 * click handler that picks its action by their Tag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Common;
using K8S.Controls;
using System.Data.SQLite;
using K8S.Model;

namespace K8S.Client
{
    /// <summary>
    /// RegistWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegistWindow : Window
    {
        /// <summary>
        /// Holds at most one server, since LoadServerInfo stops after the first matching row. It is
        /// cleared and refilled on each reload, and this same list is assigned to
        /// HttpHelper.ServerList just before a request.
        /// </summary>
        List<ServerInfo> demoApiServerList = new List<ServerInfo>();

        public RegistWindow()
        {
            InitializeComponent();
            // Loading here means a missing server entry is reported as soon as the window is
            // built, before any input.
            LoadServerInfo();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove needs the left button held, so the check guards it and the empty catch
                // swallows the exception DragMove throws when the button is already up.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch { }
        }

        private void SetBackgroundImage()
        {
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Picks the action by the Tag string; a tag matching none of the five values does
            // nothing.
            string tag = (sender as TextBlock).Tag.ToString();
            if (tag == "image")
            {
                vcode.RefreshCode();
            }
            else if (tag == "close")
            {
                // If this is the only open window the application is shut down outright; if other
                // windows are open, only this one closes.
                if (Application.Current.Windows.Count == 1)
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    this.Close();
                }
            }
            else if (tag == "min")
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else if (tag == "set")
            {
                ConfigWindow win = new ConfigWindow();
                win.Owner = this;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
                // The configuration dialog is modal, so this reload runs only after it closes and
                // reads whatever server rows the table then holds.
                LoadServerInfo();
            }
            else if (tag == "login")
            {
                // This window closes first, then the login dialog runs modally; only a true result
                // opens the setup window, and false or null ends here.
                this.Close();
                LoginForm loginForm = new LoginForm();
                bool? result = loginForm.ShowDialog();
                if (result == true && result.HasValue)
                {
                    SetupWindow setupWindow = new SetupWindow();
                    setupWindow.ShowDialog();
                }
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as UIElement).Opacity = 0.8;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as UIElement).Opacity = 1;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Checks the form from top to bottom and stops at the first failure with one warning,
            // so an empty phone is reported even when the email and passwords are empty too.
            string name = txtName.Text.Trim();
            string phone = txtPhone.Text.Trim();
            string email = txtEmail.Text.Trim();
            // Both passwords are trimmed before checking, so " 12345 " becomes "12345", five
            // characters, and fails the six-character minimum.
            string pwd = pwd1.Password.Trim();
            string pwd2 = this.pwd2.Password.Trim();
            string code = txtCode.Text.Trim();

            if (name == "")
            {
                PopupManager.ShowDialog("请输入姓名！", PopupStyle.Warning, "警告");
                return;
            }

            if (phone == "")
            {
                PopupManager.ShowDialog("请输入手机！", PopupStyle.Warning, "警告");
                return;
            }

            if (email == "")
            {
                PopupManager.ShowDialog("请输入邮箱！", PopupStyle.Warning, "警告");
                return;
            }

            if (pwd == "")
            {
                PopupManager.ShowDialog("密码不能为空！", PopupStyle.Warning, "警告");
                return;
            }

            if (pwd.Length < 6)
            {
                PopupManager.ShowDialog("密码长度不能低于6位！", PopupStyle.Warning, "警告");
                return;
            }

            if (pwd2 == "")
            {
                PopupManager.ShowDialog("确认密码不能为空！", PopupStyle.Warning, "警告");
                return;
            }

            if (pwd2 != pwd)
            {
                PopupManager.ShowDialog("密码不一致！", PopupStyle.Warning, "警告");
                return;
            }

            // The comparison ignores case, so "ab3d" matches a check code of "AB3D"; a wrong entry
            // also draws a new code.
            if (code.ToLower() != vcode.CheckCode.ToLower())
            {
                PopupManager.ShowDialog("验证码错误！", PopupStyle.Warning, "警告");
                vcode.RefreshCode();
                return;
            }

            // The request goes to the list loaded from the table; if LoadServerInfo found no row,
            // the list is empty here.
            HttpHelper.ServerList = demoApiServerList;//demo请求接口设置
            HttpHelper.SetUrl();

            // The register button stays disabled while the request is out, and each failure branch
            // in the callback turns it back on so the user can retry.
            borderRegist.IsEnabled = false;
            // The password sent is pwd2, equal to pwd after the check above, passed through
            // MD5EncryptHelper.EncryptTwice rather than the typed text.
            var p = new { Name = name, Phone = phone, Email = email, Pwd = MD5EncryptHelper.EncryptTwice(pwd2), PlatformName = SystemConfig.PlatformName };
            HttpHelper.DownloadStringAsync("User", "Query1000", p,
                delegate(object s, UploadDataCompletedEventArgs ev)
                {
                    // A transport failure ends here, before ev.Result is read.
                    if (HttpHelper.ExceptionOccur(ev))
                    {
                        PopupManager.ShowDialog("出现错误，注册失败！", PopupStyle.Warning, "警告");
                        borderRegist.IsEnabled = true;
                        return;
                    }
                    try
                    {
                        string result = Encoding.UTF8.GetString(ev.Result);
                        var jr = JsonHelper.DeserializeResult(result, InterfaceType.API);
                        if (jr != null)
                        {
                            // Success is compared as the string "true", not as a bool.
                            if (jr.Success == "true")
                            {
                                var content = jr.Content;
                                if (content != null)
                                {
                                    borderRegist.IsEnabled = true;
                                    string account = content["Account"] + "";
                                    string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                                    // The value stored locally differs from the EncryptTwice value
                                    // sent to the server.
                                    string newPWD = EncryptHelper.Protect(pwd2);//为当前 Windows 用户加密
                                    // Records the new account with the current time as 14 digits
                                    // from year to seconds, account type "0" and success true, so
                                    // a first registration inserts a row.
                                    SaveAccountInfo(account, newPWD, time,"0",true);
                                    // After this window closes, the success dialog, then login,
                                    // then setup each run only if the one before returned true.
                                    this.Close();
                                    RegistSuccess rs = new RegistSuccess(account) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                                    bool? r = rs.ShowDialog();
                                    if (r == true && r.HasValue)
                                    {
                                        LoginForm loginForm = new LoginForm();
                                        bool? loginResult = loginForm.ShowDialog();
                                        if (loginResult == true && loginResult.HasValue)
                                        {
                                            SetupWindow setupWindow = new SetupWindow();
                                            setupWindow.ShowDialog();
                                        }
                                    }
                                }
                                else
                                {
                                    // A success flag without content counts as a failure and also
                                    // draws a new check code.
                                    borderRegist.IsEnabled = true;
                                    vcode.RefreshCode();
                                    PopupManager.ShowDialog("注册失败！", PopupStyle.Warning, "警告");
                                }
                            }
                            else
                            {
                                // On a refusal the server's own message is shown as it is.
                                PopupManager.ShowDialog(jr.Message, PopupStyle.Warning, "警告");
                                borderRegist.IsEnabled = true;
                            }
                        }
                        else
                        {
                            PopupManager.ShowDialog("出现错误，注册失败！", PopupStyle.Warning, "警告");
                            borderRegist.IsEnabled = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while decoding or parsing the reply, or in the dialog
                        // chain after it, ends here with the generic message.
                        PopupManager.ShowDialog("出现错误，注册失败！", PopupStyle.Warning, "警告");
                        borderRegist.IsEnabled = true;
                    }
                }
            );
        }

        //重新加载通信地址
        private void LoadServerInfo()
        {
            // Cleared first so that a reload after the configuration dialog replaces the entries
            // instead of appending to them.
            demoApiServerList.Clear();
            // Random order combined with the break below picks one type-3 server per load; with
            // three such rows, each load takes whichever comes first in that shuffle.
            string sql = "select * from apiserver where servertype=3 order by random();";
            //随机读取demo地址，让用户均匀负载
            DataTable tb = SQLiteHelper.GetTable(sql, null);
            if (tb != null && tb.Rows.Count > 0)
            {
                ServerInfo si;
                foreach (DataRow r in tb.Rows)
                {
                    // The type is checked again in code; a row passes only if its ServerType text
                    // is exactly "3".
                    if (r["ServerType"] + "" == "3")
                    {
                        si = new ServerInfo();
                        si.IP = r["IP"] + "";
                        // A port that does not convert becomes 0.
                        si.Port = Converter.ToInt(r["Port"], 0);
                        si.Name = r["Name"] + "";
                        demoApiServerList.Add(si);
                        break;  //只读取一个demo地址
                    }
                }
            }
            // Only warns: the window stays open with an empty list.
            if (demoApiServerList.Count < 1)
            {
                MessageBox.Show("服务器配置错误，请联系软件服务商！");
            }
        }

        /// 保存登录账户信息
        private void SaveAccountInfo(string account, string pwd, string time, string accountType, bool success)
        {
            // Counts the rows that already hold this account.
            string sql = "select count(*) from accountinfo where Account=@Account";
            object count = SQLiteHelper.ExecuteScalar(sql, new SQLiteParameter[] { new SQLiteParameter("@Account", account) });
            // The count is compared as text "0". The code inserts only when no row exists and
            // success is true; otherwise it updates by account, which changes nothing when the
            // account has no row.
            if (count + "" == "0" && success != false)//如果该账户不存在
                sql = "insert into accountinfo (Account,Token,LastLogin,AccountType) values (@Account,@Token,@LastLogin,@AccountType)";
            else
                sql = "update accountinfo set Account=@Account,Token=@Token,LastLogin=@LastLogin,AccountType=@AccountType where account=@Account";
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@Account", account),
                new SQLiteParameter("@Token", pwd),
                new SQLiteParameter("@LastLogin", time),
                new SQLiteParameter("@AccountType", accountType)
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }
    }
}
