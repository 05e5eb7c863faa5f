/*
 * Bindable row model for a pending order. Each property stores its value in a private field and
 * raises PropertyChanged under its own name on every set, so grid cells bound to it refresh when
 * the order is updated in place. Most values are held as strings exactly as assigned, with no
 * parsing or checks here. Fixedly and ContractNumber are floats, LastReceiveTime is a DateTime and
 * DataGridRowBackground is a WPF Brush.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One pending (entrust) order row of EntrustOrderList, updated in place on the UI thread.
    /// </summary>
    public class EntrustOrderInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, read and written only through their properties; assigning a field
        /// directly would skip the change notice.
        /// </summary>
        private string orderID;
        private string orderNumber;
        private string openTime;
        private string productID;
        private string productName;
        private string openPrice;
        private string deal;
        private string orderCount;
        private string entrustType;
        private string isProfit;
        private string isLoss;
        private string lossPrice;
        private string profitPrice;
        private string isSell;
        private string point;
        private string colorPoint;
        private string buy;
        private string sell;
        private string profitSize;
        private string lossSize;
        private string entrustSize;
        /// <summary>
        /// The only numeric fields; both are 0 until set.
        /// </summary>
        private float fixedly;
        private float contractNumber;
        /// <summary>
        /// DateTime.MinValue until first set.
        /// </summary>
        private DateTime lastReceiveTime;
        private Brush dataGridRowBackground;

        /// <summary>
        /// The event is raised even when the new value equals the old one, so each assignment
        /// refreshes bound cells.
        /// </summary>
        public string OrderID { get { return orderID; } set { orderID = value; OnPropertyChanged("OrderID"); } }
        public string OrderNumber { get { return orderNumber; } set { orderNumber = value; OnPropertyChanged("OrderNumber"); } }
        public string OpenTime { get { return openTime; } set { openTime = value; OnPropertyChanged("OpenTime"); } }
        public string ProductID { get { return productID; } set { productID = value; OnPropertyChanged("ProductID"); } }
        public string ProductName { get { return productName; } set { productName = value; OnPropertyChanged("ProductName"); } }
        public string OpenPrice { get { return openPrice; } set { openPrice = value; OnPropertyChanged("OpenPrice"); } }
        public string Deal { get { return deal; } set { deal = value; OnPropertyChanged("Deal"); } }
        public string OrderCount { get { return orderCount; } set { orderCount = value; OnPropertyChanged("OrderCount"); } }
        public string EntrustType { get { return entrustType; } set { entrustType = value; OnPropertyChanged("EntrustType"); } }
        public string IsProfit { get { return isProfit; } set { isProfit = value; OnPropertyChanged("IsProfit"); } }
        public string IsLoss { get { return isLoss; } set { isLoss = value; OnPropertyChanged("IsLoss"); } }
        public string LossPrice { get { return lossPrice; } set { lossPrice = value; OnPropertyChanged("LossPrice"); } }
        public string ProfitPrice { get { return profitPrice; } set { profitPrice = value; OnPropertyChanged("ProfitPrice"); } }
        public string IsSell { get { return isSell; } set { isSell = value; OnPropertyChanged("IsSell"); } }
        public string Point { get { return point; } set { point = value; OnPropertyChanged("Point"); } }
        public string ColorPoint { get { return colorPoint; } set { colorPoint = value; OnPropertyChanged("ColorPoint"); } }
        public string Buy { get { return buy; } set { buy = value; OnPropertyChanged("Buy"); } }
        public string Sell { get { return sell; } set { sell = value; OnPropertyChanged("Sell"); } }
        public string ProfitSize { get { return profitSize; } set { profitSize = value; OnPropertyChanged("ProfitSize"); } }
        public string LossSize { get { return lossSize; } set { lossSize = value; OnPropertyChanged("LossSize"); } }
        public string EntrustSize { get { return entrustSize; } set { entrustSize = value; OnPropertyChanged("EntrustSize"); } }
        public float Fixedly { get { return fixedly; } set { fixedly = value; OnPropertyChanged("Fixedly"); } }
        public float ContractNumber { get { return contractNumber; } set { contractNumber = value; OnPropertyChanged("ContractNumber"); } }
        public DateTime LastReceiveTime { get { return lastReceiveTime; } set { lastReceiveTime = value; OnPropertyChanged("LastReceiveTime"); } }
        /// <summary>
        /// A Brush is a WPF dispatcher object, so one assigned here must be frozen or created on
        /// the thread that renders the grid before the binding can use it.
        /// </summary>
        public Brush DataGridRowBackground { get { return dataGridRowBackground; } set { dataGridRowBackground = value; OnPropertyChanged("DataGridRowBackground"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly, since bindings match on that
        /// string; a misspelt one leaves the cell stale.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            // Copying the delegate first means a handler removed after the null check cannot make
            // the call throw.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
