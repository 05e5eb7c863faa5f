using System.ComponentModel;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One news entry (announcement, mail or analysis). Status is "true" once read; Brush is the
    /// row colour name ("White" read, "Orange" unread) and raises PropertyChanged so a read item
    /// recolours.
    /// </summary>
    public class DataItem : INotifyPropertyChanged
    {
        private string status;
        private string brush;

        public string ID { get; set; }
        public string Title { get; set; }
        public string Time { get; set; }
        public string Status { get { return status; } set { status = value; OnPropertyChanged("Status"); } }
        public string Brush { get { return brush; } set { brush = value; OnPropertyChanged("Brush"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
