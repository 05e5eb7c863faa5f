/*
 * Changes the logged-in user's password. A click checks the old, new and confirmation entries,
 * then sends all three, passed through MD5EncryptHelper.EncryptTwice, with the user's ID to the
 * User/Query1003 call. On a success reply the user's in-memory Pwd is set to the new plain text
 * and the window closes. The user object read at construction serves as the data context, as the
 * reference for the old-password check and as the target of that update.
 */
using System;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.Model;
using K8S.Model.DataModel;

namespace K8S.Client
{
    /// <summary>
    /// SetPwd.xaml 的交互逻辑
    /// </summary>
    public partial class SetPwd : BaseForm
    {
        /// <summary>
        /// Read once at construction from UserInfoProvider.User.
        /// </summary>
        private UserInfo user = UserInfoProvider.User;

        public SetPwd()
        {
            InitializeComponent();
            this.DataContext = user;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any TextBlock sender acts as a close control; only senders of other types reach the
            // password checks below.
            if (sender is TextBlock)
            {
                this.Close();
                return;
            }

            // Entries are trimmed, so " abc123 " is checked and sent as "abc123".
            string pwd1 = this.pwd1.Password.Trim();
            if (string.IsNullOrEmpty(pwd1))
            {
                PopupManager.ShowDialog("请填写原密码！", PopupStyle.Warning, "提示");
                return;
            }
            string pwd2 = this.pwd2.Password.Trim();
            if (string.IsNullOrEmpty(pwd2))
            {
                PopupManager.ShowDialog("请填写新密码！", PopupStyle.Warning, "提示");
                return;
            }
            string pwd3 = this.pwd3.Password.Trim();
            if (string.IsNullOrEmpty(pwd3))
            {
                PopupManager.ShowDialog("请填写确认密码！", PopupStyle.Warning, "提示");
                return;
            }
            // The old password is checked locally against the plain Pwd held on the user object,
            // so a mismatch never reaches the server.
            if (pwd1 != user.Pwd)
            {
                PopupManager.ShowDialog("原密码不正确！", PopupStyle.Warning, "提示");
                return;
            }
            // The length rule applies to the new password only; the confirmation must then equal
            // it exactly.
            if (pwd2.Length < 6)
            {
                PopupManager.ShowDialog("密码长度不能低于6位！", PopupStyle.Warning, "提示");
                return;
            }
            if (pwd2 != pwd3)
            {
                PopupManager.ShowDialog("密码不一致！", PopupStyle.Warning, "提示");
                return;
            }

            string module = "User";
            string func = "Query1003";
            // Each password goes out only in its EncryptTwice form, and the confirmation is sent
            // as well even though it already matched locally.
            var p = new { ID = UserInfoProvider.User.ID, OldPwd = MD5EncryptHelper.EncryptTwice(pwd1), NewPwd = MD5EncryptHelper.EncryptTwice(pwd2), ConfirmPwd = MD5EncryptHelper.EncryptTwice(pwd3), PlatformName = SystemConfig.PlatformName };
            HttpHelper.DownloadStringAsync(module, func, p,
                            delegate(object s, UploadDataCompletedEventArgs ev)
                            {
                                if (HttpHelper.ExceptionOccur(ev))
                                {
                                    PopupManager.ShowDialog("修改密码出错！", PopupStyle.Warning, "提示");
                                    return;
                                }
                                string result = Encoding.UTF8.GetString(ev.Result);
                                // An empty body is treated as a failure instead of being parsed.
                                if (string.IsNullOrEmpty(result))
                                {
                                    PopupManager.ShowDialog("修改密码出错！", PopupStyle.Warning, "提示");
                                    return;
                                }
                                var jr = JsonHelper.DeserializeResult(result, InterfaceType.API);
                                if (jr != null)
                                {
                                    if (jr.Success == "true")
                                    {
                                        // Keeps the locally held plain password in step with the
                                        // server, so a second change in the same session is
                                        // checked against the new value.
                                        user.Pwd = pwd2;
                                        PopupManager.ShowDialog("修改成功！", PopupStyle.Success, "成功");
                                        this.Close();
                                    }
                                    else
                                    {
                                        // Shows the server's refusal text unchanged; the window
                                        // stays open for another attempt.
                                        PopupManager.ShowDialog(jr.Message, PopupStyle.Warning, "提示");
                                    }
                                }
                                else
                                {
                                    PopupManager.ShowDialog("修改密码出错！", PopupStyle.Warning, "提示");
                                }
                            }
                            );
        }

    }
}
