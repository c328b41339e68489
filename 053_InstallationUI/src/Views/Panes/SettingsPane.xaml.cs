using Installation.UI.Models;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for SettingsPane.xaml
    /// </summary>
    public partial class SettingsPane : UserControl
    {
        #region Property Declaration
        public SettingsViewModel Model { get; set; }

        public MainWindow Root { get; set; }
        #endregion

        /// <summary>
        /// Keeps the owning window so a server check can enable or disable installation.
        /// </summary>
        public SettingsPane(MainWindow parent)
        {
            Root = parent;
            InitializeComponent();
        }

        public void InitialisePane()
        {
            Model = new SettingsViewModel();
        }

        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = SettingsPaneServerUrlTextBox.Text;

            // An empty address does nothing, leaving the last result and the install state
            // unchanged.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            if (!url.EndsWith("/"))
            {
                url = url + "/";
                SettingsPaneServerUrlTextBox.Text = url;
            }  

            string CheckServerUrl = url + "ClientPrinter/CheckServer";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(CheckServerUrl);
                request.Method = "GET";
                request.ContentType = "text/plain";
                // Only reaching the server matters; the body is never read, and disposing releases
                // the connection.
                using (request.GetResponse())
                { }
                SettingTestResultFailed_Icon.Visibility = Visibility.Hidden;
                SettingTestResultFailedLabel.Visibility = Visibility.Hidden;

                SettingTestResultSuccessIcon.Visibility = Visibility.Visible;
                SettingTestResultLabel.Visibility = Visibility.Visible;
                Root.EnableInstall();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                Root.DisableInstall();
                SettingTestResultFailed_Icon.Visibility = Visibility.Visible;
                SettingTestResultFailedLabel.Visibility = Visibility.Visible;

                SettingTestResultSuccessIcon.Visibility = Visibility.Hidden;
                SettingTestResultLabel.Visibility = Visibility.Hidden;
            }           
        }
    }
}
