using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for UninstallPane.xaml
    /// </summary>
    public partial class UninstallPane : UserControl
    {
        /// <summary>
        /// Introductory screen for removal; it only loads its markup.
        /// </summary>
        public UninstallPane()
        {
            InitializeComponent();
        }
    }
}
