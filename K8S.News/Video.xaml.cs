using K8S.Base;
using K8S.Model;
using System.Windows.Input;

namespace K8S.News
{
    /// <summary>
    /// 财经视频: shows the page at UserInfo.FinanceUrl (SystemPar Finance_Url).
    /// </summary>
    public partial class Video : BaseForm
    {
        private static Video page = null;

        /// <summary>
        /// 获取窗体全局对象; a closed window cannot be shown again, so the next call makes a new one.
        /// </summary>
        public static Video GetSingle()
        {
            if (page == null)
            {
                page = new Video();
            }
            return page;
        }

        private Video()
        {
            InitializeComponent();
            this.Closed += (sender, e) => page = null;
            string url = UserInfoProvider.User.FinanceUrl;
            if (!string.IsNullOrEmpty(url))
            {
                browser.Navigate(url);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
