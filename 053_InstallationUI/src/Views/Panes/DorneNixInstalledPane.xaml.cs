using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for DorneNixInstalledPane.xaml
    /// </summary>
    public partial class DorneNixInstalledPane : UserControl
    {
        /// <summary>
        /// Shown when a fax server service exists on the machine; setup then ends.
        /// </summary>
        public DorneNixInstalledPane()
        {
            InitializeComponent();
        }
    }
}
