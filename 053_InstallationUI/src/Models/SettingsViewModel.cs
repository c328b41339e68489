using System;
using Installation.UI.ViewModels;

namespace Installation.UI.Models
{
    public class SettingsViewModel: BaseViewModel
    {
        private string _serverURL;
        public SettingsViewModel() 
        {
            ServerUrl = "http://faxserver/dornenix";
        }

        public string ServerUrl
        {
            get { return _serverURL; }
            set 
            { 
                // Trims every assigned URL; a null assignment throws here.
                _serverURL = value.Trim();
                OnPropertyChanged("ServerUrl");
            }
        }
    }
}
