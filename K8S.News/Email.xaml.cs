/*
 * Shows system mail in one reused page. GetSingle lazily creates that page, and its constructor
 * checks the email menu item, sets the title and calls LoadData. LoadData binds the cached
 * NewsInfoProvider.NewsList entry for Email, or calls RefreshData when the entry is missing or has
 * no items. RefreshData's callback builds DataItems from the server's JSON, sorts them, and
 * replaces both the cached list and emailList's ItemsSource. Double-clicking an item shows it in a
 * modal DetailWindow, and closing the page unchecks the menu item.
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
    public partial class Email
    {
        /// <summary>
        /// Set once by GetSingle and reused for every later request for the page.
        /// </summary>
        private static Email page = null;

        /// <summary>
        /// 获取窗体全局对象
        /// </summary>
        /// <returns>窗体全局对象</returns>
        public static Email GetSingle()
        {
            // The private constructor only runs here, so there is at most one page per process.
            if (page == null)
            {
                page = new Email();
            }
            return page;
        }

        /// <summary>
        /// 主窗体
        /// </summary>
        private Email()
        {
            this.InitializeComponent();

            // Cleared again by LayoutDocument_Closing, so the menu item mirrors whether the page
            // is open.
            UIElements.ItemEmail.IsChecked = true;
            this.Title = "系统邮件";

            // Must follow InitializeComponent, since LoadData assigns emailList.ItemsSource.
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
            // Opens nothing when no row is selected or when the row is not a DataItem.
            if (this.emailList.SelectedItem != null)
            {
                var model = this.emailList.SelectedItem as DataItem;

                if (model != null)
                {
                    // DetailWindow receives the entire bound list as well as the clicked item; if
                    // ItemsSource is some other type, the list argument is null.
                    DetailWindow win = new DetailWindow(NewsType.Email, this.emailList.ItemsSource as List<DataItem>, model);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Owning the dialog by the main window makes CenterOwner center it there;
                    // ShowDialog waits until it closes.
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
            // The server is queried every time, whatever the cache holds.
            RefreshData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            //内存中无数据，请求数据
            if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Email.ToString()) || NewsInfoProvider.NewsList[NewsType.Email.ToString()].Count == 0)
            {
                // The list is filled later, in the request's callback. The return avoids reading a
                // cache key that may not exist.
                RefreshData();
                return;
            }

            //直接使用内存中数据 
            this.emailList.ItemsSource = NewsInfoProvider.NewsList[NewsType.Email.ToString()];
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefreshData()
        {
            // The request is asynchronous: this call returns at once, and the lambda later decides
            // what the page shows.
            Common.HttpHelper.DownloadStringAsync("System", "Query9606", new { Col = 20, ManagerID = UserInfoProvider.User.ID, Type = NewsType.Email.ToString(), Platform = SystemConfig.PlatformName },
                    (object sender, UploadDataCompletedEventArgs e) =>
                    {
                        // On failure the existing list and cache are left in place.
                        if (Common.HttpHelper.ExceptionOccur(e))
                        {
                            return;
                        }

                        // Exceptions while parsing or mapping are caught and ignored, so the page
                        // keeps its previous state.
                        try
                        {
                            // The bytes are read as UTF-8 text before parsing as an API result.
                            Common.JsonResult result = Common.JsonHelper.DeserializeResult(Encoding.UTF8.GetString(e.Result), Common.InterfaceType.API);

                            // Any Success value other than the string "true" leaves the list
                            // alone.
                            if (result != null && result.Success == "true")
                            {
                                JToken token = result.Content;
                                if (token == null) return;

                                List<DataItem> list = new List<DataItem>();

                                foreach (var item in token)
                                {
                                    // Missing fields become "" through the string concatenation. A
                                    // Status of 1 gives "true" with a White brush; anything else
                                    // gives "false" with Orange.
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

                                // With no records, neither the cache nor the list is replaced.
                                if (list.Count > 0)
                                {
                                    // "false" orders before "true", so items whose Status is not 1
                                    // move to the front while each group keeps the server order:
                                    // 1, 0, 1 becomes 0, 1, 1.
                                    list = list.OrderBy(p => p.Status).ToList();

                                    // A new key is added, and an existing key has its list
                                    // replaced, so the cache holds one list per type.
                                    if (!NewsInfoProvider.NewsList.ContainsKey(NewsType.Email.ToString()))
                                    {
                                        NewsInfoProvider.NewsList.Add(NewsType.Email.ToString(), list);
                                    }
                                    else
                                    {
                                        NewsInfoProvider.NewsList[NewsType.Email.ToString()] = list;
                                    }

                                    //插入到列表中 
                                    this.emailList.ItemsSource = list;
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
            UIElements.ItemEmail.IsChecked = false;
        }
    }
}
