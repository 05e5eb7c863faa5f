/*
 * Shows system announcements in one shared page instance. The first GetSingle call builds it; the
 * constructor checks the announcement menu item, sets the title and calls LoadData. LoadData
 * reuses the announcement list cached in NewsInfoProvider.NewsList when it has items, and
 * otherwise calls RefreshData. RefreshData sends a query and maps each returned record to a
 * DataItem, then orders the items and writes the result to the cache and to announceList. A
 * double-click opens the selected item in a modal DetailWindow, and closing the page unchecks the
 * menu item.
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
    public partial class Announce
    {
        /// <summary>
        /// Remains null until GetSingle first runs; after that it always refers to the same page.
        /// </summary>
        private static Announce page = null;

        /// <summary>
        /// 获取窗体全局对象
        /// </summary>
        /// <returns>窗体全局对象</returns>
        public static Announce GetSingle()
        {
            // Lazy creation through the private constructor means callers share one page and
            // whatever list it already shows.
            if (page == null)
            {
                page = new Announce();
            }
            return page;
        }

        /// <summary>
        /// 主窗体
        /// </summary>
        private Announce()
        {
            this.InitializeComponent();

            // Paired with LayoutDocument_Closing, which clears this check again.
            UIElements.ItemAnnounce.IsChecked = true;
            this.Title = "系统公告";

            // Called after InitializeComponent, because LoadData writes to announceList.
            LoadData();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// 内容双击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件初始数据</param>
        private void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // An empty selection or an item that is not a DataItem opens nothing.
            if (this.announceList.SelectedItem != null)
            {
                var model = this.announceList.SelectedItem as DataItem;

                if (model != null)
                {
                    // The detail window receives the full bound list plus the chosen item; an
                    // ItemsSource of another type would make the list argument null.
                    DetailWindow win = new DetailWindow(NewsType.Announce, this.announceList.ItemsSource as List<DataItem> , model);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Setting the main window as owner lets CenterOwner place the dialog over it;
                    // ShowDialog blocks until the dialog closes.
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing always re-queries the server and ignores the cache.
            RefreshData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            //内存中无数据，请求数据
            if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Announce.ToString()) || NewsInfoProvider.NewsList[NewsType.Announce.ToString()].Count == 0)
            {
                // The list stays unbound until the asynchronous reply arrives. Returning here
                // skips the cache lookup, which needs the key to exist.
                RefreshData();
                return;
            }

            //直接使用内存中数据 
            this.announceList.ItemsSource = NewsInfoProvider.NewsList[NewsType.Announce.ToString()];
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefreshData()
        {
            // The reply is handled in the lambda after this call has returned; the query names the
            // Announce type, the current user and the platform.
            Common.HttpHelper.DownloadStringAsync("System", "Query9606", new { Col = 20, ManagerID = UserInfoProvider.User.ID, Type = NewsType.Announce.ToString(), Platform = SystemConfig.PlatformName },
                    (object sender, UploadDataCompletedEventArgs e) =>
                    {
                        // A failed request keeps the old list and cache.
                        if (Common.HttpHelper.ExceptionOccur(e))
                        {
                            return;
                        }

                        // An exception anywhere in parsing or mapping is swallowed, and nothing on
                        // the page changes.
                        try
                        {
                            // The response bytes are decoded as UTF-8 and then parsed as an API
                            // result.
                            Common.JsonResult result = Common.JsonHelper.DeserializeResult(Encoding.UTF8.GetString(e.Result), Common.InterfaceType.API);

                            // Only the exact string "true" counts as success.
                            if (result != null && result.Success == "true")
                            {
                                JToken token = result.Content;
                                if (token == null) return;

                                List<DataItem> list = new List<DataItem>();

                                foreach (var item in token)
                                {
                                    // Concatenating with "" maps an absent field to "". A Status
                                    // of 1 yields "true" and "White"; any other value, or none,
                                    // yields "false" and "Orange".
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

                                // Zero records leave the previous cache entry and the displayed
                                // list unchanged.
                                if (list.Count > 0)
                                {
                                    // Because "false" sorts before "true", items whose Status is
                                    // not 1 are listed first, in the server's order; for 1, 0, 1
                                    // the 0 item moves to the top.
                                    list = list.OrderBy(p => p.Status).ToList();

                                    // Add runs only when the key is new; otherwise the indexer
                                    // overwrites the entry, so each type maps to one list.
                                    if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Announce.ToString()))
                                    {
                                        NewsInfoProvider.NewsList.Add(NewsType.Announce.ToString(), list);
                                    }
                                    else
                                    {
                                        NewsInfoProvider.NewsList[NewsType.Announce.ToString()] = list;
                                    }
                                    //插入到列表中 
                                    this.announceList.ItemsSource = list;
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
            UIElements.ItemAnnounce.IsChecked = false;
        }
    }
}
