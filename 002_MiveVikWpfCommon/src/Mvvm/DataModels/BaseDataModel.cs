using System.ComponentModel;

namespace MiveVik.WpfCommon.Mvvm.DataModels
{
    /// <summary>
    /// Base of bindable data models: NotifyPropertyChanged raises PropertyChanged for a name.
    /// </summary>
    public class BaseDataModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
