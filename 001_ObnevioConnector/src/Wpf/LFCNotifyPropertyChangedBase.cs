using System.ComponentModel;

namespace Obnevio.Connector.Wpf
{
    /// <summary>
    /// Base of the view models and wizard models: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class LFCNotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
