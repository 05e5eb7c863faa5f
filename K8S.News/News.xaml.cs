/*
 * Shows one of three news lists (Metal, Economy, Calendar) in a single document page reached
 * through GetSingle. Lists are cached in NewsInfoProvider.NewsList under the type's name. LoadData
 * shows the cached list and calls RefreshData only when that entry is missing or empty; the
 * refresh button always calls RefreshData. RefreshData asks the server for the type current at
 * call time and writes the reply into the cache. The field type is shared by the menu handler,
 * both loaders and the detail window.
 */
using K8S.DataModel;
using K8S.Model;
using K8S.Model.DataModel;
using System;
using System.Net;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace K8S.News
{
    /// <summary>
    /// 财经新闻: the Metal, Economy and Calendar lists, one shown at a time.
    /// </summary>
    public partial class News
    {
        /// <summary>
        /// Set only by GetSingle and cleared nowhere in this class, so closing the page does not
        /// make the next GetSingle build a new one.
        /// </summary>
        private static News page = null;

        /// <summary>
        /// 当前显示的新闻类型
        /// </summary>
        private NewsType type = NewsType.Metal;

        /// <summary>
        /// 获取窗体全局对象
        /// </summary>
        public static News GetSingle()
        {
            if (page == null)
            {
                page = new News();
            }
            return page;
        }

        private News()
        {
            this.InitializeComponent();

            UIElements.ItemNews.IsChecked = true;
            this.Title = "财经新闻";

            LoadData();
        }

        /// <summary>
        /// 切换新闻类型
        /// </summary>
        private void type_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            // The menu item's Tag must hold a NewsType name, e.g. "Economy". Any other text, or a
            // null Tag (which becomes ""), makes Enum.Parse throw.
            type = (NewsType)Enum.Parse(typeof(NewsType), item.Tag + "");
            itemMetal.IsChecked = type == NewsType.Metal;
            itemEconomy.IsChecked = type == NewsType.Economy;
            itemCalendar.IsChecked = type == NewsType.Calendar;
            // Cleared first so that, when the new type has no cached list and a request goes out,
            // the old type's rows are not left on screen until the reply comes.
            this.newsList.ItemsSource = null;
            LoadData();
        }

        /// <summary>
        /// 内容双击事件
        /// </summary>
        private void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = this.newsList.SelectedItem as DataItem;
            if (model != null)
            {
                // The detail window gets the whole shown list, the clicked item and the current
                // type, and opens modal over the main window.
                DetailWindow win = new DetailWindow(type, this.newsList.ItemsSource as List<DataItem>, model);
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
            }
        }

        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            //内存中无数据，请求数据
            if (!NewsInfoProvider.NewsList.ContainsKey(type.ToString()) || NewsInfoProvider.NewsList[type.ToString()].Count == 0)
            {
                // An absent key and an empty list are treated alike. Both send a request, and
                // ItemsSource is left for the reply to set.
                RefreshData();
                return;
            }

            this.newsList.ItemsSource = NewsInfoProvider.NewsList[type.ToString()];
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefreshData()
        {
            // The type is kept for the reply: the user may switch to another type before it comes.
            NewsType t = type;
            Common.HttpHelper.DownloadStringAsync("System", "Query9606", new { Col = 20, ManagerID = UserInfoProvider.User.ID, Type = t.ToString(), Platform = SystemConfig.PlatformName },
                    (object sender, UploadDataCompletedEventArgs e) =>
                    {
                        // On a transport error the callback returns at once, leaving both the
                        // cache and the shown list as they were.
                        if (Common.HttpHelper.ExceptionOccur(e))
                        {
                            return;
                        }

                        try
                        {
                            // The reply bytes are read as UTF-8. Any exception from here on lands
                            // in the empty catch, so a malformed reply changes nothing.
                            Common.JsonResult result = Common.JsonHelper.DeserializeResult(Encoding.UTF8.GetString(e.Result), Common.InterfaceType.API);

                            if (result != null && result.Success == "true")
                            {
                                JToken token = result.Content;
                                if (token == null) return;

                                List<DataItem> list = new List<DataItem>();

                                foreach (var item in token)
                                {
                                    // Missing fields become empty strings through + "". Status "1"
                                    // gives Status "true" and Brush "White"; any other value, a
                                    // missing one included, gives "false" and "Orange".
                                    list.Add(
                                        new DataItem
                                        {
                                            ID = item["ID"] + "",
                                            Title = item["Title"] + "",
                                            Time = item["SendTime"] + "",
                                            Status = (item["Status"] + "") == "1" ? "true" : "false",
                                            Brush = (item["Status"] + "") == "1" ? "White" : "Orange"
                                        }
                                        );
                                }

                                // An empty reply is not stored: the cache keeps what it had, and
                                // if that was nothing, the next LoadData for this type requests
                                // again.
                                if (list.Count > 0)
                                {
                                    // Unread first.
                                    list = list.OrderBy(p => p.Status).ToList();
                                    // With the sort above, [true A, false B, true C] becomes [B,
                                    // A, C], since "false" sorts before "true" and OrderBy keeps
                                    // each group in server order. The cache is replaced even if
                                    // another type is now on screen; the list is shown only if the
                                    // user is still on t.
                                    NewsInfoProvider.NewsList[t.ToString()] = list;

                                    if (t == type)
                                    {
                                        this.newsList.ItemsSource = list;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
        }

        private void LayoutDocument_Closing(object sender, CancelEventArgs e)
        {
            UIElements.ItemNews.IsChecked = false;
        }
    }
}
