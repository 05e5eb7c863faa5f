namespace K8S.Client
{
    /// <summary>
    /// 本地保存的登录账户（accountinfo 表的一行）
    /// </summary>
    public class AccountInfo
    {
        public string Account { get; set; }
        /// <summary>yyyyMMddHHmmss; Substring(6) is the DES key of the saved password.</summary>
        public string LastLoginTime { get; set; }
        /// <summary>0 模拟, 1 实盘 (the index in LoginForm's cbType).</summary>
        public int AccountType { get; set; }
        public string AccessToken { get; set; }
        public string Pwd { get; set; }
    }
}
