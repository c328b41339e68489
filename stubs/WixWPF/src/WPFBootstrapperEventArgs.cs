// Stand-in for WixWPF's WPFBootstrapperEventArgs<T> (WixWPF is not served): only what 053 (Installation.UI) uses.
using System;

namespace WixWPF
{
    /// <summary>
    /// An engine event handed to the window: the engine's own arguments and whether the window took the event over.
    /// Cancel: for an event that answers the engine (a ResultEventArgs), the application answers Result.Cancel;
    /// for ApplyComplete the application leaves the result as it is (the window goes on, e.g. detects again).
    /// </summary>
    public class WPFBootstrapperEventArgs<T> where T : EventArgs
    {
        public WPFBootstrapperEventArgs(T arguments)
        {
            this.Arguments = arguments;
        }

        public T Arguments { get; private set; }

        public bool Cancel { get; set; }
    }
}
