using System.Windows.Controls;

namespace K8S.Model
{
    public delegate void RemoteServerConnectHandler();//远程服务器连接状态改变事件

    /// <summary>
    /// Static handles on side-toolbar items so other code can recolour, close or trigger them.
    /// </summary>
    public static class UIElements
    {
        /// <summary>
        /// 侧边工具栏商品列表按钮便于自动关闭
        /// </summary>
        public static MenuItem ItemProductList;
        /// <summary>
        /// 侧边工具栏公告按钮便于改变按钮颜色
        /// </summary>
        public static MenuItem ItemAnnounce;
        /// <summary>
        /// 侧边工具栏邮件按钮便于改变按钮颜色
        /// </summary>
        public static MenuItem ItemEmail;
        /// <summary>
        /// 侧边工具栏技术分析按钮便于改变按钮颜色
        /// </summary>
        public static MenuItem ItemAnalysis;
        /// <summary>
        /// 侧边工具栏经济/专家新闻按钮便于改变按钮颜色
        /// </summary>
        public static MenuItem ItemNews;
        /// <summary>
        /// 侧边工具栏 买入 按钮便于快捷开仓
        /// </summary>
        public static MenuItem ItemMarketOrder;
        /// <summary>
        /// 侧边工具栏 挂单 按钮便于快捷开仓
        /// </summary>
        public static MenuItem ItemEnOrder;
        /// <summary>
        /// 侧边工具栏历史订单按钮便于关闭
        /// </summary>
        public static MenuItem ItemHistoryOrder;
        /// <summary>
        /// 侧边工具栏出入金统计按钮便于关闭
        /// </summary>
        public static MenuItem ItemOrderStatistics;

        /// <summary>
        /// 面板容器子窗口引用子窗口
        /// </summary>
        public static AvalonDock.Layout.LayoutDocumentPane StockPanel;
    }
}
