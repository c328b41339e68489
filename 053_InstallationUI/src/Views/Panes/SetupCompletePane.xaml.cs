using System.Windows;
using System.Windows.Controls;

namespace Installation.UI.Views.Panes
{
    /// <summary>
    /// Interaction logic for SetupCompletePane.xaml
    /// </summary>
    public partial class SetupCompletePane : UserControl
    {
        /// <summary>
        /// Confirmation screen shown after installation finishes; it holds no logic of its own.
        /// </summary>
        public SetupCompletePane()
        {
            InitializeComponent();
        }
    }
}
