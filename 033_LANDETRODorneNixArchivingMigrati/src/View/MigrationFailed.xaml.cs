using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows.Controls;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.ViewModels;

namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.View
{
    /// <summary>
    /// Interaction logic for MigrationFailed.xaml
    /// </summary>
    public partial class MigrationFailed : Page, INavigateable
    {
        /// <summary>
        /// The DataContext is set before InitializeComponent so that bindings resolve to the view
        /// model on the first pass.
        /// </summary>
        public MigrationFailed(FinishedViewModel vm)
        {
            this.DataContext = vm;
            InitializeComponent();
        }

        public bool CanNavigate(NavigationViewModel vmm)
        {
            return (true);
        }
        /// <summary>
        /// Disables the navigator so the user cannot leave this page once it is shown.
        /// </summary>
        public void Navigated(NavigationViewModel vm)
        {
            vm.DisableNavigator = true;
        }

        public System.Windows.FrameworkElement GetUIElement()
        {
            return(this);
        }
        #region IDisposable Members

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        #endregion
    }
}
