namespace K8S.Model.DataModel
{
    /// <summary>
    /// One row of the order report (ReportWindow), the last one holding the totals.
    /// </summary>
    public class ReportOrderModel
    {
        public string OrderNumber { get; set; }
        public string OpenTime { get; set; }
        public string ProductName { get; set; }
        public string OrderCount { get; set; }
        public string Deal { get; set; }
        public string OpenPrice { get; set; }
        public string Deposit { get; set; }
        public string OccupyFunds { get; set; }
        public string Interest { get; set; }
        public string ProfitAndLoss { get; set; }
        public string NetProfit { get; set; }
        public string CloseTime { get; set; }
    }
}
