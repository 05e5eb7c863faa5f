namespace K8S.Model.DataModel
{
    /// <summary>
    /// Chart periods in ascending order, from one minute up to one month.
    /// </summary>
    public enum DataInterval
    {
        M1,//1分
        M5,//5分
        M15,//15分
        M30,//30分
        H1,//1时
        H4,//4时
        D1,//日线
        W1,//周线
        MN//月线
    }; //行情图时间周期
}
