using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for AlreadyInstalledPane.xaml
    /// </summary>
    public partial class AlreadyInstalledPane : UserControl
    {
        /// <summary>
        /// Shown when the same configuration is already installed; it offers only Finish.
        /// </summary>
        public AlreadyInstalledPane()
        {
            InitializeComponent();
        }
    }
}
