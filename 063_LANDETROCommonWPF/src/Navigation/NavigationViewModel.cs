using System.Windows;
using LANDETRO.Common.WPF.MVVM;

namespace LANDETRO.Common.WPF.Navigation
{
    /// <summary>
    /// Shows one page at a time in a region (bind the region's content to CurrentElement) and holds
    /// the navigator's state.
    /// </summary>
    public class NavigationViewModel : SimpleViewModelBase
    {
        private bool _disableNavigator;
        private INavigateable _currentPage;

        /// <summary>
        /// True when the page shown does not let the user move on or back (the navigation buttons
        /// are disabled).
        /// </summary>
        public bool DisableNavigator
        {
            get { return this._disableNavigator; }
            set { this._disableNavigator = value; OnPropertyChanged("DisableNavigator"); }
        }

        /// <summary>
        /// The element of the page shown, or null before the first navigation.
        /// </summary>
        public FrameworkElement CurrentElement
        {
            get { return this._currentPage == null ? null : this._currentPage.GetUIElement(); }
        }

        /// <summary>
        /// Shows page in place of the current one, unless the current page refuses to be left;
        /// the page left is disposed. Returns whether the page is shown.
        /// </summary>
        public bool Navigate(INavigateable page)
        {
            if (this._currentPage != null)
            {
                if (!this._currentPage.CanNavigate(this))
                {
                    return false;
                }
                this._currentPage.Dispose();
            }

            this.DisableNavigator = false;
            this._currentPage = page;
            page.Navigated(this);
            OnPropertyChanged("CurrentElement");
            return true;
        }
    }
}
