namespace K8S.Model.DataModel
{
    /// <summary>
    /// One row of the cash report (CashReport): a deposit, withdrawal or settlement.
    /// </summary>
    public class CashReportModel
    {
        public string MoneyNum { get; set; }
        public string Name { get; set; }
        public string Account { get; set; }
        public string TypeName { get; set; }
        public string CreateMoney { get; set; }
        public string NowMoney { get; set; }
        public string UpdateTime { get; set; }
    }
}
