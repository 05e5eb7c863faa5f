/*
 * Holds one statistics row whose setters each store the value and raise PropertyChanged with that
 * property's name, so a bound grid redraws just that cell when the row is updated in place. A set
 * raises the event even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One row of OrderStatistic (per product, row 0 the "总计" total); updated in place each pass.
    /// </summary>
    public class StatisticObject : INotifyPropertyChanged
    {
        private string name;
        private string total;
        private string totalNet;
        private string colorTotal;
        private string colorNet;
        private string action;
        private int orderCount;
        private Brush dataGridRowBackground;

        /// <summary>
        /// Each string passed to OnPropertyChanged must match its property's name exactly, or
        /// bindings to that property stop refreshing.
        /// </summary>
        public string Name { get { return name; } set { name = value; OnPropertyChanged("Name"); } }
        public int OrderCount { get { return orderCount; } set { orderCount = value; OnPropertyChanged("OrderCount"); } }
        public string Total { get { return total; } set { total = value; OnPropertyChanged("Total"); } }
        public string TotalNet { get { return totalNet; } set { totalNet = value; OnPropertyChanged("TotalNet"); } }
        public string ColorTotal { get { return colorTotal; } set { colorTotal = value; OnPropertyChanged("ColorTotal"); } }
        public string ColorNet { get { return colorNet; } set { colorNet = value; OnPropertyChanged("ColorNet"); } }
        public string Action { get { return action; } set { action = value; OnPropertyChanged("Action"); } }
        public Brush DataGridRowBackground { get { return dataGridRowBackground; } set { dataGridRowBackground = value; OnPropertyChanged("DataGridRowBackground"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
