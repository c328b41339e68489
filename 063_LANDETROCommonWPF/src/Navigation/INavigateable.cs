using System;
using System.Windows;

namespace LANDETRO.Common.WPF.Navigation
{
    /// <summary>
    /// A page that the NavigationViewModel shows in its region.
    /// </summary>
    public interface INavigateable : IDisposable
    {
        /// <summary>
        /// Whether the page may be left now (asked before the navigator shows another page).
        /// </summary>
        bool CanNavigate(NavigationViewModel vm);

        /// <summary>
        /// Called once the page is shown; the page may set the navigator's state.
        /// </summary>
        void Navigated(NavigationViewModel vm);

        /// <summary>
        /// The element that the region displays.
        /// </summary>
        FrameworkElement GetUIElement();
    }
}
