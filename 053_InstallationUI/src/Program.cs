using System;
using System.Windows;

namespace Installation.UI
{
    /// <summary>
    /// Under Burn the engine's managed host loads WixWPF's bootstrapper application (named in
    /// BootstrapperCore.config), which creates MainWindow from this assembly. Started on its own, the screens
    /// show without an engine: Bootstrapper stays null, so no button plans, applies or detects.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
