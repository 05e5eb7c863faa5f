/*
 * Bindable model for one product. Every property stores into a private field and raises
 * PropertyChanged with its own name on each set, with no checks or conversion. Quote values such
 * as Buy, Sell, Change, High and Low are held as strings. Scale is an int; ContractNumber, BaseNum
 * and Fixedly are floats; LastClose is a double. Several WPF Brushes and a Visibility carry
 * display state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One product row: server settings plus the quote ProductInfoProvider computes; it is updated in
    /// place from the worker thread, so every property raises PropertyChanged.
    /// </summary>
    public class ProductInfo : INotifyPropertyChanged
    {
        private string productId;
        private string productName;
        private string tableName;
        private string isBuy;
        private string isSell;
        private string profitSize;
        private string lossSize;
        private string entrustSize;
        private string sell;
        private string buy;
        private string change;
        private string changeRate;
        private string arrow;
        /// <summary>
        /// BuyInt/BuyFloat and SellInt/SellFloat are separate strings with separate notices.
        /// Nothing here keeps them in step with Buy and Sell, so a caller changing Buy sets these
        /// too if they are to match.
        /// </summary>
        private string buyInt;
        private string buyFloat;
        private string sellInt;
        private string sellFloat;
        private string high;
        private string low;
        private string toolTip;
        private int scale;
        private float contractNumber;
        private float baseNum;
        private float fixedly;
        /// <summary>
        /// The only double; High, Low and the prices stay strings.
        /// </summary>
        private double lastClose;
        /// <summary>
        /// DateTime.MinValue until first set.
        /// </summary>
        private DateTime lastReceiveTime;
        /// <summary>
        /// default(Visibility) is Visible, so a new product shows until this is set otherwise.
        /// </summary>
        private Visibility visibility;
        private Brush brush;
        private Brush colorTrade;
        private Brush colorBg;
        /// <summary>
        /// A Brush assigned from a thread other than the UI thread must be frozen before bound
        /// elements can use it.
        /// </summary>
        private Brush colorChange;

        /// <summary>
        /// Each setter raises its notice even when the value is unchanged, so every assignment
        /// refreshes bound targets.
        /// </summary>
        public string ProductId { get { return productId; } set { productId = value; OnPropertyChanged("ProductId"); } }
        public string ProductName { get { return productName; } set { productName = value; OnPropertyChanged("ProductName"); } }
        public string TableName { get { return tableName; } set { tableName = value; OnPropertyChanged("TableName"); } }
        public string IsBuy { get { return isBuy; } set { isBuy = value; OnPropertyChanged("IsBuy"); } }
        public string IsSell { get { return isSell; } set { isSell = value; OnPropertyChanged("IsSell"); } }
        public string ProfitSize { get { return profitSize; } set { profitSize = value; OnPropertyChanged("ProfitSize"); } }
        public string LossSize { get { return lossSize; } set { lossSize = value; OnPropertyChanged("LossSize"); } }
        public string EntrustSize { get { return entrustSize; } set { entrustSize = value; OnPropertyChanged("EntrustSize"); } }
        public string Sell { get { return sell; } set { sell = value; OnPropertyChanged("Sell"); } }
        public string Buy { get { return buy; } set { buy = value; OnPropertyChanged("Buy"); } }
        public string Change { get { return change; } set { change = value; OnPropertyChanged("Change"); } }
        public string ChangeRate { get { return changeRate; } set { changeRate = value; OnPropertyChanged("ChangeRate"); } }
        public string Arrow { get { return arrow; } set { arrow = value; OnPropertyChanged("Arrow"); } }
        public string BuyInt { get { return buyInt; } set { buyInt = value; OnPropertyChanged("BuyInt"); } }
        public string BuyFloat { get { return buyFloat; } set { buyFloat = value; OnPropertyChanged("BuyFloat"); } }
        public string SellInt { get { return sellInt; } set { sellInt = value; OnPropertyChanged("SellInt"); } }
        public string SellFloat { get { return sellFloat; } set { sellFloat = value; OnPropertyChanged("SellFloat"); } }
        public string High { get { return high; } set { high = value; OnPropertyChanged("High"); } }
        public string Low { get { return low; } set { low = value; OnPropertyChanged("Low"); } }
        public string ToolTip { get { return toolTip; } set { toolTip = value; OnPropertyChanged("ToolTip"); } }
        public int Scale { get { return scale; } set { scale = value; OnPropertyChanged("Scale"); } }
        public float ContractNumber { get { return contractNumber; } set { contractNumber = value; OnPropertyChanged("ContractNumber"); } }
        public float BaseNum { get { return baseNum; } set { baseNum = value; OnPropertyChanged("BaseNum"); } }
        public float Fixedly { get { return fixedly; } set { fixedly = value; OnPropertyChanged("Fixedly"); } }
        public double LastClose { get { return lastClose; } set { lastClose = value; OnPropertyChanged("LastClose"); } }
        public DateTime LastReceiveTime { get { return lastReceiveTime; } set { lastReceiveTime = value; OnPropertyChanged("LastReceiveTime"); } }
        public Visibility Visibility { get { return visibility; } set { visibility = value; OnPropertyChanged("Visibility"); } }
        public Brush Brush { get { return brush; } set { brush = value; OnPropertyChanged("Brush"); } }
        public Brush ColorTrade { get { return colorTrade; } set { colorTrade = value; OnPropertyChanged("ColorTrade"); } }
        public Brush ColorBg { get { return colorBg; } set { colorBg = value; OnPropertyChanged("ColorBg"); } }
        public Brush ColorChange { get { return colorChange; } set { colorChange = value; OnPropertyChanged("ColorChange"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The passed name must match the property name exactly, since bindings look it up by that
        /// string; a mismatch leaves targets stale.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            // Copied to a local so that, with sets arriving from more than one thread, a handler
            // removed between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
