using System.ComponentModel;

namespace LANDETRO.Common.WPF.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings of a view.
    /// </summary>
    public abstract class SimpleViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bindings that the property with the given name has a new value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
