// Stand-in for WixWPF's BaseBAWindow (WixWPF is not served): only what 053 (Installation.UI) uses.
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixWPF
{
    /// <summary>
    /// The window of a Burn bootstrapper application. WPFBootstrapperApplication creates it, sets Bootstrapper
    /// and calls the On... methods on the window's thread as the engine raises its events.
    /// </summary>
    public class BaseBAWindow : Window
    {
        /// <summary>The running bootstrapper application (its Engine plans, applies and detects); null outside Burn.</summary>
        public BootstrapperApplication Bootstrapper { get; set; }

        /// <summary>True when the event carries engine arguments and nobody has taken it over yet.</summary>
        protected bool IsValid<T>(WPFBootstrapperEventArgs<T> args) where T : System.EventArgs
        {
            return args != null && args.Arguments != null && !args.Cancel;
        }

        public virtual void OnApplyComplete(WPFBootstrapperEventArgs<ApplyCompleteEventArgs> args) { }

        public virtual void OnDetectComplete(WPFBootstrapperEventArgs<DetectCompleteEventArgs> args) { }

        public virtual void OnDetectPackageComplete(WPFBootstrapperEventArgs<DetectPackageCompleteEventArgs> args) { }

        public virtual void OnExecuteMsiMessage(WPFBootstrapperEventArgs<ExecuteMsiMessageEventArgs> args) { }

        public virtual void OnPlanComplete(WPFBootstrapperEventArgs<PlanCompleteEventArgs> args) { }
    }
}
