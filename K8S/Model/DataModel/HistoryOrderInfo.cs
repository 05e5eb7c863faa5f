/*
 * Row model for a closed order. All order values are plain auto-properties holding strings and
 * raise no notice. DataGridRowBackground alone raises PropertyChanged, so the row can be
 * recoloured after it is bound.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One closed order row of HistoryOrderList; only the row background changes after loading.
    /// </summary>
    public class HistoryOrderInfo : INotifyPropertyChanged
    {
        private Brush dataGridRowBackground;

        public string OrderID { get; set; }
        public string OpenType { get; set; }
        public string ProductID { get; set; }
        public string OrderNumber { get; set; }
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }
        public string ProductName { get; set; }
        public string OrderCount { get; set; }
        public string Deal { get; set; }
        public string OpenPrice { get; set; }
        public string ClosePrice { get; set; }
        public string Interest { get; set; }
        public string ProfitAndLoss { get; set; }
        public string NetProfit { get; set; }
        public string Point { get; set; }
        public string Deposit { get; set; }
        /// <summary>
        /// Only this property notifies; changing any other after binding will not refresh its cell.
        /// </summary>
        public Brush DataGridRowBackground { get { return dataGridRowBackground; } set { dataGridRowBackground = value; OnPropertyChanged("DataGridRowBackground"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            // Copy of the delegate, so a handler removed after the null check cannot cause a null
            // call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
