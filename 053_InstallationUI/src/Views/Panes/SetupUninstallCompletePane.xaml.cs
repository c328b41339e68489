using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for SetupUninstallCompletePane.xaml
    /// </summary>
    public partial class SetupUninstallCompletePane : UserControl
    {
        /// <summary>
        /// Confirmation screen shown after removal finishes; it holds no logic of its own beyond
        /// loading its markup.
        /// </summary>
        public SetupUninstallCompletePane()
        {
            InitializeComponent();
        }
    }
}
