/*
 * Holds one user's account, session and feature settings as a bindable object for a WPF view. Most
 * setters store the value in its backing field and then raise PropertyChanged with the property's
 * name, so bound controls re-read it. AllowFlashTrade also raises FlashTradeChanged after that
 * notification. SystemTime, ID, Pwd and EntrustDeadLine raise nothing when set. No setter
 * validates or converts its input, so callers must supply values in the exact text form that
 * readers expect.
 */
using System.ComponentModel;
using System;
using System.Windows;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// The object is shared by reference with every view bound to it, so a single setter call
    /// updates all of those views at once.
    /// </summary>
    public class UserInfo : INotifyPropertyChanged
    {
        private string account;
        private string token;
        private string accessToken;
        private string maxVolume;
        private string minVolume;
        private string name;
        private string accountType;
        private string accountMoney;
        private string accountNet;
        private string marginOccupied;
        private string availableOccupied;
        private string lossWarnRate;
        private string profitAndLoss;
        private string profitAndLossNet;
        private string marketOrderCount;
        private string entrustOrderCount;
        private string allowTrade;
        /// <summary>
        /// A DateTime field starts at DateTime.MinValue, which SystemTime returns until something
        /// assigns it.
        /// </summary>
        private DateTime systemTime;
        private string showTime;
        private string scale;
        private string security;
        /// <summary>
        /// These color fields start as non-empty text, so a view bound to them has a value to show
        /// before any setter runs; setters may replace it with any string.
        /// </summary>
        private string securityColor = "Green";
        private string profitColor = "Red";
        private string netColor = "Red";
        private string allowBulkWare;
        /// <summary>
        /// Left unassigned, this takes the default of the Visibility enum, which is Visible, so the
        /// bulk-ware element shows until the setter hides it.
        /// </summary>
        private Visibility bulkWareVisibility;
        /// <summary>
        /// 禁止闪电交易标志监听事件
        /// </summary>
        public event Action<string> FlashTradeChanged;
        /// <summary>
        /// Starts as "false", so flash trading stays off until a value is assigned. That assignment
        /// also raises FlashTradeChanged.
        /// </summary>
        private string allowFlashTrade = "false";
        private string allowReverseTrade;
        private string allowTwowayTrade;
        /// <summary>
        /// Flags here are strings, not booleans: they start as the text "false", and readers must
        /// compare the text itself.
        /// </summary>
        private string isValidTime = "false";

        private string enableNews = "false";
        private string enableVideo="false";
        private string enableAnalysis="false";
        private string enableQQ="false";
        /// <summary>
        /// These start as the text "1" and "false" and are returned unchanged until a setter
        /// replaces them.
        /// </summary>
        private string qqType="1";
        private string qqNum="false";
        private string enableTel="false";
        private string telephone="1";
        private string enableWeb = "false";
        /// <summary>
        /// Starting at an empty string rather than null means a bound view gets text even before
        /// these are set.
        /// </summary>
        private string website = "";
        private string cashUrl = "";
        private string financeUrl = "";
        private string enableReport = "false";
        private string shortName = "";

        /// <summary>
        /// Auto-properties raise no change notification, so a bound view does not refresh when
        /// these three change.
        /// </summary>
        public int ID { get; set; }
        public string Pwd { get; set; }
        public string EntrustDeadLine { get; set; }

        /// <summary>
        /// Each property below follows one pattern: the getter returns the field, and the setter
        /// stores the value and then notifies with the property's own name. The notification fires
        /// even when the new value equals the old one.
        /// </summary>
        public string Account{get{return account;}set{account = value;OnPropertyChanged("Account");}}
        public string Token { get { return token; } set { token = value; OnPropertyChanged("Token"); } }
        public string AccessToken { get { return accessToken; } set { accessToken = value; OnPropertyChanged("AccessToken"); } }
        public string MaxVolume { get { return maxVolume; } set { maxVolume = value; OnPropertyChanged("MaxVolume"); } }
        public string MinVolume { get { return minVolume; } set { minVolume = value; OnPropertyChanged("MinVolume"); } }
        public string Name { get { return name; } set { name = value; OnPropertyChanged("Name"); } }
        public string AccountType { get { return accountType; } set { accountType = value; OnPropertyChanged("AccountType"); } }
        public string AccountMoney { get { return accountMoney; } set { accountMoney = value; OnPropertyChanged("AccountMoney"); } }
        public string AccountNet { get { return accountNet; } set { accountNet = value; OnPropertyChanged("AccountNet"); } }
        public string MarginOccupied { get { return marginOccupied; } set { marginOccupied = value; OnPropertyChanged("MarginOccupied"); } }
        public string AvailableOccupied { get { return availableOccupied; } set { availableOccupied = value; OnPropertyChanged("AvailableOccupied"); } }
        public string LossWarnRate { get { return lossWarnRate; } set { lossWarnRate = value; OnPropertyChanged("LossWarnRate"); } }
        public string ProfitAndLoss { get { return profitAndLoss; } set { profitAndLoss = value; OnPropertyChanged("ProfitAndLoss"); } }
        public string ProfitAndLossNet { get { return profitAndLossNet; } set { profitAndLossNet = value; OnPropertyChanged("ProfitAndLossNet"); } }
        public string MarketOrderCount { get { return marketOrderCount; } set { marketOrderCount = value; OnPropertyChanged("MarketOrderCount"); } }
        public string EntrustOrderCount { get { return entrustOrderCount; } set { entrustOrderCount = value; OnPropertyChanged("EntrustOrderCount"); } }
        public string AllowTrade { get { return allowTrade; } set { allowTrade = value; OnPropertyChanged("AllowTrade"); } }
        /// <summary>
        /// Unlike its neighbours, this setter only stores the value and calls OnPropertyChanged for
        /// nothing, so a view bound to SystemTime keeps its old value; ShowTime is the property
        /// that notifies.
        /// </summary>
        public DateTime SystemTime { get { return systemTime; } set { systemTime = value; } }
        public string ShowTime { get { return showTime; } set { showTime = value; OnPropertyChanged("ShowTime"); } }
        public string Scale { get { return scale; } set { scale = value; OnPropertyChanged("Scale"); } }
        public string Security { get { return security; } set { security = value; OnPropertyChanged("Security"); } }
        public string SecurityColor { get { return securityColor; } set { securityColor = value; OnPropertyChanged("SecurityColor"); } }
        public string ProfitColor { get { return profitColor; } set { profitColor = value; OnPropertyChanged("ProfitColor"); } }
        public string NetColor { get { return netColor; } set { netColor = value; OnPropertyChanged("NetColor"); } }
        public string AllowBulkWare { get { return allowBulkWare; } set { allowBulkWare = value; OnPropertyChanged("AllowBulkWare"); } }
        /// <summary>
        /// Because the type is Visibility, a view can bind this directly to an element's Visibility
        /// with no converter.
        /// </summary>
        public Visibility BulkWareVisibility { get { return bulkWareVisibility; } set { bulkWareVisibility = value; OnPropertyChanged("BulkWareVisibility"); } }
        /// <summary>
        /// Raises PropertyChanged first, then FlashTradeChanged with the new value. Both fire on
        /// every set, even when the value is unchanged, so subscribers must tolerate repeats.
        /// </summary>
        public string AllowFlashTrade { get { return allowFlashTrade; } set { allowFlashTrade = value; OnPropertyChanged("AllowFlashTrade"); if (FlashTradeChanged != null) { FlashTradeChanged(value); } } }
        /// <summary>
        /// These hold text in the same form as the other flags, and setting them raises only
        /// PropertyChanged.
        /// </summary>
        public string AllowReverseTrade { get { return allowReverseTrade; } set { allowReverseTrade = value; OnPropertyChanged("AllowReverseTrade"); } }
        public string AllowTwowayTrade { get { return allowTwowayTrade; } set { allowTwowayTrade = value; OnPropertyChanged("AllowTwowayTrade"); } }
        public string IsValidTime { get { return isValidTime; } set { isValidTime = value; OnPropertyChanged("IsValidTime"); } }
        public string EnableNews { get { return enableNews; } set { enableNews = value; OnPropertyChanged("EnableNews"); } }
        public string EnableVideo { get { return enableVideo; } set { enableVideo = value; OnPropertyChanged("EnableVideo"); } }
        public string EnableAnalysis { get { return enableAnalysis; } set { enableAnalysis = value; OnPropertyChanged("EnableAnalysis"); } }
        public string EnableQQ { get { return enableQQ; } set { enableQQ = value; OnPropertyChanged("EnableQQ"); } }
        /// <summary>
        /// The initial text for QQType and QQNum comes from the field initialisers above, and these
        /// properties return it unchanged until set.
        /// </summary>
        public string QQType { get { return qqType; } set { qqType = value; OnPropertyChanged("QQType"); } }
        public string QQNum { get { return qqNum; } set { qqNum = value; OnPropertyChanged("QQNum"); } }
        public string EnableTel { get { return enableTel; } set { enableTel = value; OnPropertyChanged("EnableTel"); } }
        public string Telephone { get { return telephone; } set { telephone = value; OnPropertyChanged("Telephone"); } }
        public string EnableWeb { get { return enableWeb; } set { enableWeb = value; OnPropertyChanged("EnableWeb"); } }
        /// <summary>
        /// The property is named WebSite but the field is website, so the notification text must
        /// use "WebSite" for bindings to match.
        /// </summary>
        public string WebSite { get { return website; } set { website = value; OnPropertyChanged("WebSite"); } }
        public string CashUrl { get { return cashUrl; } set { cashUrl = value; OnPropertyChanged("CashUrl"); } }
        public string FinanceUrl { get { return financeUrl; } set { financeUrl = value; OnPropertyChanged("FinanceUrl"); } }
        public string EnableReport { get { return enableReport; } set { enableReport = value; OnPropertyChanged("EnableReport"); } }
        public string ShortName { get { return shortName; } set { shortName = value; OnPropertyChanged("ShortName"); } }
            /// <summary>
            /// WPF binding subscribes here; every notifying setter above reaches it through
            /// OnPropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property name exactly, not the field name (for example
        /// "AvailableOccupied", not "availableOccupied"), or bound views will not refresh.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            // With no subscribers the event field is null, so this check lets properties be set
            // before any view binds without throwing.
            if (PropertyChanged != null)
            {
                // The sender is this object, so a handler shared by several UserInfo instances can
                // tell which one changed.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
