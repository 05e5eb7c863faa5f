/*
 * Shows a message box with only an OK button through ConfirmDialog, blocking until it closes.
 */
namespace K8S.Controls
{
    public static class PopupManager
    {
        /// <summary>
        /// 在当前活动窗口上弹出模态消息框，style 决定图标和颜色。
        /// </summary>
        public static void ShowDialog(string message, PopupStyle style, string title = "提示")
        {
            new ConfirmDialog(message, title, style, false).ShowDialog();
        }
    }
}
