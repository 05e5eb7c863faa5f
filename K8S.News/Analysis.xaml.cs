/*
 * Shows the market-analysis list in one reused page. GetSingle creates it once, and the
 * constructor checks the matching UIElements menu item, sets the title and calls LoadData.
 * LoadData binds the list cached in NewsInfoProvider.NewsList under the Analysis key, or calls
 * RefreshData when that entry is missing or empty. RefreshData queries the server, turns each JSON
 * record into a DataItem, sorts the items, and stores the new list both in the cache and as the
 * list's ItemsSource. A double-click opens the selected item in a modal DetailWindow, and closing
 * the page clears the menu check.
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
    public partial class Analysis
    {
        /// <summary>
        /// Holds the single instance handed out by GetSingle and stays null until the first call.
        /// </summary>
        private static Analysis page = null;

        /// <summary>
        /// 获取窗体全局对象
        /// </summary>
        /// <returns>窗体全局对象</returns>
        public static Analysis GetSingle()
        {
            // The constructor is private, so this is the only place an instance is created; each
            // later call returns the same page.
            if (page == null)
            {
                page = new Analysis();
            }
            return page;
        }

        /// <summary>
        /// 主窗体
        /// </summary>
        private Analysis()
        {
            this.InitializeComponent();

            // Set here and cleared in LayoutDocument_Closing, so the menu item shows whether this
            // page is open.
            UIElements.ItemAnalysis.IsChecked = true;
            this.Title = "市场分析";
            
            // Runs after InitializeComponent, so analysisList exists before LoadData sets its
            // ItemsSource.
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
            // There may be no selection, and the as cast yields null for an item that is not a
            // DataItem, so both checks are needed.
            if (this.analysisList.SelectedItem != null)
            {
                var model = this.analysisList.SelectedItem as DataItem;

                if (model != null)
                {
                    // Passes the whole bound list along with the chosen item; if ItemsSource is
                    // not a List<DataItem>, the cast gives DetailWindow null for the list.
                    DetailWindow win = new DetailWindow(NewsType.Analysis, this.analysisList.ItemsSource as List<DataItem>, model);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The detail window is owned by the main window so that CenterOwner places it
                    // over that window; ShowDialog returns only after the window closes.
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
            // This always queries the server, even when the cache already holds items.
            RefreshData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            //内存中无数据，请求数据
            if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Analysis.ToString()) || NewsInfoProvider.NewsList[NewsType.Analysis.ToString()].Count == 0)
            {
                // Nothing is bound at this point; the list appears only once the request's
                // callback succeeds. The return skips the cache read below, which needs the key to
                // exist.
                RefreshData();
                return;
            }

            //直接使用内存中数据 
            this.analysisList.ItemsSource = NewsInfoProvider.NewsList[NewsType.Analysis.ToString()];
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefreshData()
        {
            // The call returns at once, and everything that changes the page happens later in this
            // lambda, once the response arrives.
            Common.HttpHelper.DownloadStringAsync("System", "Query9606", new {Col = 20, ManagerID = UserInfoProvider.User.ID, Type = NewsType.Analysis.ToString(), Platform = SystemConfig.PlatformName },
                    (object sender, UploadDataCompletedEventArgs e) =>
                    {
                        // After a failed request the current list and the cache stay unchanged.
                        if (Common.HttpHelper.ExceptionOccur(e))
                        {
                            return;
                        }

                        // Any exception from parsing or building the list is caught and ignored,
                        // which leaves the page and the cache as they were.
                        try
                        {
                            Common.JsonResult result = Common.JsonHelper.DeserializeResult(Encoding.UTF8.GetString(e.Result), Common.InterfaceType.API);

                            // Success is compared with the string "true", so any other value,
                            // "True" included, changes nothing.
                            if (result != null && result.Success == "true")
                            {
                                JToken token = result.Content;
                                if (token == null) return;

                                List<DataItem> list = new List<DataItem>();

                                foreach (var item in token)
                                {
                                    // Appending "" turns a missing field into "" rather than null.
                                    // A Status of 1 gives Status "true" and Brush "White"; 0, a
                                    // missing status or any other value gives "false" and
                                    // "Orange".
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

                                // An empty result leaves both the cache and the bound list as they
                                // were.
                                if (list.Count > 0)
                                {
                                    // "false" sorts before "true", so items whose Status is not 1
                                    // come first. OrderBy is stable, so the server order holds
                                    // within each group: statuses 1, 0, 1 become the 0 item, then
                                    // the two 1 items.
                                    list = list.OrderBy(p => p.Status).ToList();

                                    // Add is used only for an absent key; otherwise the indexer
                                    // replaces the old list, so the cache keeps one list per type.
                                    if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Analysis.ToString()))
                                    {
                                        NewsInfoProvider.NewsList.Add(NewsType.Analysis.ToString(), list);
                                    }
                                    else
                                    {
                                        NewsInfoProvider.NewsList[NewsType.Analysis.ToString()] = list;
                                    }

                                    //插入到列表中 
                                    this.analysisList.ItemsSource = list;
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
            UIElements.ItemAnalysis.IsChecked = false;
        }
    }
}
