/*
 * Shows one item of a news list and steps through its neighbours. The window keeps the list and
 * the current index. Each step shows the item's local title and time at once, then fetches the
 * full text from the server asynchronously. A successful reply marks the item read and fills in
 * the text only if that item is still the one shown.
 */
using K8S.Base;
using K8S.Common;
using K8S.Controls;
using K8S.DataModel;
using K8S.Model;
using K8S.Model.DataModel;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace K8S.News
{
    /// <summary>
    /// 信息详情: one item of a news list, with steps to the previous and next item.
    /// </summary>
    public partial class DetailWindow : BaseForm
    {
        private NewsType type;
        private List<DataItem> list;
        private int index;

        public DetailWindow(NewsType type, List<DataItem> list, DataItem item)
        {
            InitializeComponent();
            CanResize = false;
            this.type = type;
            this.list = list;
            // Item must be an element of list; otherwise IndexOf gives -1 and list[index] in
            // ShowItem throws.
            this.index = list.IndexOf(item);
            ShowItem();
        }

        /// <summary>
        /// 显示当前条目，从服务器取正文（同时记为已读）
        /// </summary>
        private void ShowItem()
        {
            DataItem item = list[index];
            txtTitle.Text = item.Title;
            txtTime.Text = item.Time;
            txtContent.Text = "";
            // Disabling the buttons at the ends keeps index within 0 to Count-1; for example,
            // index 2 of a 3-item list leaves only Prev enabled.
            btnPrev.IsEnabled = index > 0;
            btnNext.IsEnabled = index < list.Count - 1;

            HttpHelper.DownloadStringAsync("System", "Query9607", new { ID = item.ID, Type = type.ToString(), ManagerID = UserInfoProvider.User.ID }, (sender, e) =>
            {
                if (HttpHelper.ExceptionOccur(e))
                {
                    PopupManager.ShowDialog("获取信息失败！", PopupStyle.Warning, "警告");
                    return;
                }
                JsonResult result = JsonHelper.DeserializeResult(Encoding.UTF8.GetString(e.Result), InterfaceType.API);
                if (result == null || result.Success != "true" || result.Content == null)
                {
                    PopupManager.ShowDialog(result != null && !string.IsNullOrEmpty(result.Message) ? result.Message : "获取信息失败！", PopupStyle.Warning, "警告");
                    return;
                }
                // The read state is set on the item itself, so it sticks even when the user has
                // already moved to another item.
                item.Status = "true";
                item.Brush = "White";
                // The user may have stepped on before the reply came.
                if (list[index] != item) return;
                txtTitle.Text = result.Content["Title"] + "";
                txtTime.Text = result.Content["SendTime"] + "";
                txtContent.Text = result.Content["Text"] + "";
            });
        }

        private void prev_Click(object sender, RoutedEventArgs e)
        {
            index--;
            ShowItem();
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            index++;
            ShowItem();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
