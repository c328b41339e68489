using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for OldPrinterClient.xaml
    /// </summary>
    public partial class OldPrinterClient : UserControl
    {
        /// <summary>
        /// Shown when an older client must be removed before this version installs.
        /// </summary>
        public OldPrinterClient()
        {
            InitializeComponent();
        }
    }
}
