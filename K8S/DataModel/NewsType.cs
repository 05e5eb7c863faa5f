namespace K8S.DataModel
{
    /// <summary>
    /// News categories; None ends the list, for news of no type.
    /// </summary>
    public enum NewsType //新闻类型
    {
        Announce,//公告
        Email,//邮件
        Analysis,//技术分析
        Metal,//贵金属
        Economy,//经济
        Calendar,//财经日历
        None
    }
}; //新闻类型
