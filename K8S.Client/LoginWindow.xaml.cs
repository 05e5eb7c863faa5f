/*
 * Runs the login dialog: a click disables the button and posts a fixed account to the
 * User/Query1001 endpoint, and the callback parses the JSON reply into the shared
 * UserInfoProvider.User. On success the comma-separated TableName list seeds
 * KLineDataProvider.Cache with one Product per code, then the user, product and K-line providers
 * start and the dialog closes with DialogResult true. Failed or rejected replies re-enable the
 * button for another try.
 */
namespace K8S.Client
{
    using K8S.Common;
    using K8S.Model;
    using K8S.Model.DataModel;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Net;
    using System.Text;
    using System.Windows;

    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Disabling stops a second request while one is pending; every non-success exit of
            // LoginCallBack turns the button back on.
            this.btnLogin.IsEnabled = false;
            HttpHelper.DownloadStringAsync("User", "Query1001", new { Account = "DemoUser", PWD = "PASSWORD_PLACEHOLDER", Source = SystemConfig.PlatformName }, new UploadDataCompletedEventHandler(this.LoginCallBack));
        }

        private void LoginCallBack(object sender, UploadDataCompletedEventArgs e)
        {
            if (HttpHelper.ExceptionOccur(e))
            {
                this.btnLogin.IsEnabled = true;
                return;
            }
            string jsonString = Encoding.UTF8.GetString(e.Result);
            JsonResult result = JsonHelper.DeserializeResult(jsonString, InterfaceType.API);
            // Success is compared as the text "true", so a missing or different value counts as
            // failure.
            if ((result != null) && (result.Success == "true"))
            {
                JToken content = result.Content;
                if (content != null)
                {
                    UserInfo user = UserInfoProvider.User;
                    // string.Concat on a JToken yields its text, and a missing field yields an
                    // empty string instead of null.
                    user.Account = string.Concat(content["Account"]);
                    user.AllowTrade = string.Concat(content["IsAllowTrade"]);
                    user.Name = string.Concat(content["Name"]);
                    user.Token = string.Concat(content["Token"]);
                    user.ID = 2;
                    string tableName = string.Concat(content["TableName"]);
                    // When TableName is empty, nothing is started and the login button comes back.
                    if (!string.IsNullOrEmpty(tableName))
                    {
                        string[] productCodes = tableName.Split(new char[] { ',' });
                        if ((productCodes != null) && (productCodes.Length > 0))
                        {
                            // The cache is filled before the three providers are started.
                            this.InitializeProducts(productCodes);
                            UserInfoProvider.Start();
                            ProductInfoProvider.Start();
                            KLineDataProvider.Start();
                            base.DialogResult = true;
                        }
                    }
                    else
                    {
                        this.btnLogin.IsEnabled = true;
                    }
                }
                else
                {
                    this.btnLogin.IsEnabled = true;
                }
            }
            else
            {
                this.btnLogin.IsEnabled = true;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // This handler ends the whole application rather than just closing the dialog.
            Application.Current.Shutdown();
        }

        private void InitializeProducts(string[] productCodes)
        {
            foreach (string code in productCodes)
            {
                if (!string.IsNullOrEmpty(code))
                {
                    // For example " ag1" becomes "AG1"; with the ContainsKey check, input
                    // "ag1,AG1" adds only one Product.
                    string key = code.ToUpper().Trim();
                    if (!KLineDataProvider.Cache.ContainsKey(key))
                    {
                        KLineDataProvider.Cache.Add(key, new Product(key));
                    }
                }
            }
        }
    }
}
