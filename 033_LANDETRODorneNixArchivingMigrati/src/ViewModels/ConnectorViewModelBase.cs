using System;
using LANDETRO.Common.WPF.MVVM;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.Model;
using System.Windows;
using System.IO;
using LANDETRO.Common.WPF.Localization;
namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.ViewModels
{
    /// <summary>
    /// Base for the connection entry pages. Derived classes set _valid inside UpdateValidation,
    /// which FieldValid then reads.
    /// </summary>
    public abstract class ConnectorViewModelBase : SimpleViewModelBase
    {
        private IHavePassword _password;
        
        protected bool _valid;

        public ObservableConnection Connection { get; set; }

        public ConnectorViewModelBase(ObservableConnection con)
        {
            this.Connection = con;
        }

        /// <summary>
        /// Shows the error box and returns false when the entered values are invalid.
        /// </summary>
        public virtual bool FieldValid()
        {
            UpdateValidation();
            if (_valid == false)
                MessageBox.Show(LocalizationCore.GetCurrentDictionary().Translate("ErrorInvalidConnection"));

            return (_valid);
        }

        public IHavePassword PasswordInterface { set { _password = value; } }

        /// <summary>
        /// Returns an empty string when no password control has been attached.
        /// </summary>
        public string GetPassword()
        {
            if (_password != null)
                return (_password.Password);
            return ("");
        }

        public virtual void UpdateValidation()
        {

        }
    }
    class AccessConnectorViewModel : ConnectorViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        bool _userInterected;
        public AccessConnectorViewModel(ObservableConnection con)
            : base(con)
        {
            
        }

        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public System.Windows.Input.ICommand SelectFile 
        {
            get
            {
                return (new DelegateCommand<object>(onFileSelect));
            } 
        }

        public string SelectedPath
        {
            get { return (Connection.DataStorePath); }
            // Any assignment counts as user input, so validation errors become visible from then
            // on.
            set { _userInterected = true; Connection.DataStorePath = value; OnPropertyChanged("SelectedPath"); }
        }

        void onFileSelect(object sender)
        {
            var f = new Microsoft.Win32.OpenFileDialog();
            f.Filter = "Access Database (*.mdb) | *.mdb";
            var result = f.ShowDialog();
            if (result != null && (bool)result)
            {
                // FileName is already a full path, and InitialDirectory is normally empty, so the
                // result is just the chosen file.
                SelectedPath = f.InitialDirectory + f.FileName;
            }
        }

        /// <summary>
        /// Returns a non-empty string when the path is missing or does not point to an existing
        /// file.
        /// </summary>
        string PathValidation(string path)
        {
            string result = string.Empty;
            if ((string.IsNullOrEmpty(path)))
            {
                    result = "error";
            }
            else if (!File.Exists(path))
            {
                result = "error";
            }
            return result;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return (String.Empty); }
        }

        public string this[string columnName]
        {
            get
            {
                // The first query is swallowed so that a page which has just opened shows no
                // error, and _valid keeps its old value.
                if (_userInterected == false)
                {
                    _userInterected = true;
                    return (String.Empty);
                }

                string result = String.Empty;
                if (columnName == "SelectedPath")
                {
                    result = PathValidation(SelectedPath);
                }
                if (result == String.Empty)
                    _valid = true;
                else
                    _valid = false;

                return (result);
            }
        }
        /// <summary>
        /// Raising the change notice makes the binding query the indexer again, and that query
        /// updates _valid.
        /// </summary>
        public override void UpdateValidation()
        {
            this.OnPropertyChanged("SelectedPath");
        }

        #endregion
    }



}
