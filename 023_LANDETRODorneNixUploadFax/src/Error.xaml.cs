using System.Windows;
using System.Windows.Controls;

namespace LANDETRO.DorneNix.UploadFax
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : Window
    {
        /// <summary>
        /// Shown modally by MainWindow; the message is wrapped at 400 pixels so long texts grow the
        /// dialog downward.
        /// </summary>
        public Error(string message)
        {
            this.InitializeComponent();
            this.lbErrorDesc.Text = message;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
