/*
 * Bindable row model for an open order. Each property keeps a private field and raises
 * PropertyChanged under its own name on every set, so the grids that bind one instance refresh as
 * its values change. Prices, counts and results are strings as assigned. ContractNumber is a
 * float, LastReceiveTime a DateTime, IsChecked a bool, and the two row backgrounds are WPF
 * Brushes.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One open market order; MarketOrderInfoProvider updates it in place, the order lists bind it.
    /// Flags are the strings "true"/"false", Deal is "买" or "卖", LossSize is negative like
    /// ProductInfo's.
    /// </summary>
    public class OrderInfo : INotifyPropertyChanged
    {
        private string orderID;
        private string productID;
        private string productName;
        private string deal;
        private string orderCount;
        private string openPrice;
        private string nowPrice;
        private string isSell;
        private string isProfit;
        private string isLoss;
        private string profitPrice;
        private string lossPrice;
        private string profitAndLoss;
        private string netProfit;
        private string buy;
        private string sell;
        private string profitSize;
        private string lossSize;
        /// <summary>
        /// ContractNumber starts at 0 and LastReceiveTime at DateTime.MinValue until assigned.
        /// </summary>
        private float contractNumber;
        private DateTime lastReceiveTime;
        /// <summary>
        /// A real bool, unlike the string flags; false until set.
        /// </summary>
        private bool isChecked;
        private Brush dataGridRowBackground;
        /// <summary>
        /// Second row background, independent of the first. Each has its own property and notice,
        /// so setting one never changes the other.
        /// </summary>
        private Brush dataGridRowBackground1;

        /// <summary>
        /// Every setter raises its notice even when the value is unchanged, so repeated updates
        /// with equal values still refresh the cells.
        /// </summary>
        public string OrderID { get { return orderID; } set { orderID = value; OnPropertyChanged("OrderID"); } }
        public string ProductID { get { return productID; } set { productID = value; OnPropertyChanged("ProductID"); } }
        public string ProductName { get { return productName; } set { productName = value; OnPropertyChanged("ProductName"); } }
        public string Deal { get { return deal; } set { deal = value; OnPropertyChanged("Deal"); } }
        public string OrderCount { get { return orderCount; } set { orderCount = value; OnPropertyChanged("OrderCount"); } }
        public string OpenPrice { get { return openPrice; } set { openPrice = value; OnPropertyChanged("OpenPrice"); } }
        public string NowPrice { get { return nowPrice; } set { nowPrice = value; OnPropertyChanged("NowPrice"); } }
        public string IsSell { get { return isSell; } set { isSell = value; OnPropertyChanged("IsSell"); } }
        public string IsProfit { get { return isProfit; } set { isProfit = value; OnPropertyChanged("IsProfit"); } }
        public string IsLoss { get { return isLoss; } set { isLoss = value; OnPropertyChanged("IsLoss"); } }
        public string ProfitPrice { get { return profitPrice; } set { profitPrice = value; OnPropertyChanged("ProfitPrice"); } }
        public string LossPrice { get { return lossPrice; } set { lossPrice = value; OnPropertyChanged("LossPrice"); } }
        /// <summary>
        /// ProfitAndLoss and NetProfit are kept as given strings; nothing here derives one from the
        /// other or from the prices.
        /// </summary>
        public string ProfitAndLoss { get { return profitAndLoss; } set { profitAndLoss = value; OnPropertyChanged("ProfitAndLoss"); } }
        public string NetProfit { get { return netProfit; } set { netProfit = value; OnPropertyChanged("NetProfit"); } }
        public string Buy { get { return buy; } set { buy = value; OnPropertyChanged("Buy"); } }
        public string Sell { get { return sell; } set { sell = value; OnPropertyChanged("Sell"); } }
        public string ProfitSize { get { return profitSize; } set { profitSize = value; OnPropertyChanged("ProfitSize"); } }
        public string LossSize { get { return lossSize; } set { lossSize = value; OnPropertyChanged("LossSize"); } }
        public float ContractNumber { get { return contractNumber; } set { contractNumber = value; OnPropertyChanged("ContractNumber"); } }
        public DateTime LastReceiveTime { get { return lastReceiveTime; } set { lastReceiveTime = value; OnPropertyChanged("LastReceiveTime"); } }
        public bool IsChecked { get { return isChecked; } set { isChecked = value; OnPropertyChanged("IsChecked"); } }
        public Brush DataGridRowBackground { get { return dataGridRowBackground; } set { dataGridRowBackground = value; OnPropertyChanged("DataGridRowBackground"); } }
        /// <summary>
        /// As with any Brush here, a value set from another thread must be frozen before the UI can
        /// use it.
        /// </summary>
        public Brush DataGridRowBackground1 { get { return dataGridRowBackground1; } set { dataGridRowBackground1 = value; OnPropertyChanged("DataGridRowBackground1"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The string must equal the property name, since bindings match on it.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            // Local copy, so an unsubscribe between the check and the call cannot leave a null
            // delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
