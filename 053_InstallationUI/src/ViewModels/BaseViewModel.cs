using System.ComponentModel;

namespace Installation.UI.ViewModels
{
    /// <summary>
    /// Only NextButtonEnabled raises change notifications; setting NextText or BackText does not
    /// update bound controls.
    /// </summary>
    public class BaseViewModel
    {
        private string _next = "Next";
        private bool _nextEnabled = true;
        /// <summary>
        /// Public but also wrapped by BackText; writing the field directly skips any notification.
        /// </summary>
        public string _back = "Back";

        public BaseViewModel() { }

        public string NextText
        {
            get { return _next; }
            set { _next = value; }
        }
        public bool NextButtonEnabled
        {
            get { return _nextEnabled; }
            set
            {
                _nextEnabled = value;
                OnPropertyChanged("NextButtonEnabled");
            }
        }

        #region Property Change Notification

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, args);
            }
        }
        #endregion

        #region Validation Values

        public string BackText
        {
            get { return _back; }
            set { _back = value; }
        }
        #endregion
    }
}
