// Stand-in for WixWPF's bootstrapper application (WixWPF is not served): the class Burn's managed host loads.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(WixWPF.WPFBootstrapperApplication))]

namespace WixWPF
{
    /// <summary>
    /// Creates the bundle's window (the first public concrete BaseBAWindow in an assembly beside this one),
    /// starts detection, forwards the engine's events to the window on its thread and quits the engine when the
    /// window closes.
    /// </summary>
    public class WPFBootstrapperApplication : BootstrapperApplication
    {
        private BaseBAWindow _window;

        protected override void Run()
        {
            Type windowType = FindWindowType();
            if (windowType == null)
            {
                this.Engine.Log(LogLevel.Error, "WixWPF: no BaseBAWindow found beside " + typeof(WPFBootstrapperApplication).Assembly.Location);
                this.Engine.Quit(-1);
                return;
            }
            this._window = (BaseBAWindow)Activator.CreateInstance(windowType);
            this._window.Bootstrapper = this;
            this.DetectPackageComplete += (s, e) => this.Forward(e, this._window.OnDetectPackageComplete);
            this.DetectComplete += (s, e) => this.Forward(e, this._window.OnDetectComplete);
            this.PlanComplete += (s, e) => this.Forward(e, this._window.OnPlanComplete);
            this.ExecuteMsiMessage += (s, e) =>
            {
                if (this.Forward(e, this._window.OnExecuteMsiMessage))
                {
                    e.Result = Result.Cancel;
                }
            };
            this.ApplyComplete += (s, e) => this.Forward(e, this._window.OnApplyComplete);
            this._window.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
            this.Engine.Detect();
            if (this.Command.Display != Display.None && this.Command.Display != Display.Embedded)
            {
                this._window.Show();
            }
            Dispatcher.Run();
            this.Engine.Quit(0);
        }

        /// <summary>Calls the window's handler on the window's thread; returns whether the window set Cancel.</summary>
        private bool Forward<T>(T arguments, Action<WPFBootstrapperEventArgs<T>> handler) where T : EventArgs
        {
            WPFBootstrapperEventArgs<T> args = new WPFBootstrapperEventArgs<T>(arguments);
            this._window.Dispatcher.Invoke(new Action(() => handler(args)));
            return args.Cancel;
        }

        private static Type FindWindowType()
        {
            string folder = Path.GetDirectoryName(typeof(WPFBootstrapperApplication).Assembly.Location);
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    Type type = assembly.GetTypes().FirstOrDefault(t => t.IsPublic && !t.IsAbstract && typeof(BaseBAWindow).IsAssignableFrom(t) && t != typeof(BaseBAWindow));
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch (Exception)
                {
                    // Not a managed assembly, or one whose types cannot be loaded: not the window's.
                }
            }
            return null;
        }
    }
}
