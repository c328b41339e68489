using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WixWPF;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Installation.UI.Views.Panes;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Installation.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseBAWindow
    {
        /// <summary>
        /// Starts as Installing and only switches to Uninstalling when a command-line argument or
        /// matching client build says so; the button and pane choices in OnDetectComplete depend on
        /// this value.
        /// </summary>
        public OperationInProcess InstallType = OperationInProcess.Installing;
        /// <summary>
        /// Stays false until the first detect pass has run CheckForPreviousInstalles, so later
        /// detect passes report completion instead of re-running the registry checks.
        /// </summary>
        public bool InitComplete = false;

        public bool IsInstalled = false;
        
        SettingsPane _settingsPane = null;
        /// <summary>
        /// Filled by OnDetectPackageComplete, one entry per package id; a repeated id overwrites
        /// the earlier state.
        /// </summary>
        Dictionary<string, PackageState> _packageStates = new Dictionary<string, PackageState>();

        string DorneNixClientConfig = @"SOFTWARE\LANDETRO Fax & Voice\DorneNix Client\Config";
        string DorneNixServerConfig = @"SOFTWARE\LANDETRO Fax & Voice\DorneNix";

        public MainWindow()
        {         
            // Any argument containing "/uninstall", including the executable path itself, switches
            // the window to uninstall mode.
            if (Environment.GetCommandLineArgs().Length > 0)
            {
                var args = Environment.GetCommandLineArgs().ToList();
                args.ForEach(
                arg =>
                {
                    if (arg.Contains("/uninstall"))
                    {
                        InstallType = OperationInProcess.Uninstalling;
                    }
                });
            }

            // The panes are chosen after InitializeComponent because ShowSettingPane and
            // ShowUninstallPane set the named controls it creates.
            InitializeComponent();
            switch (InstallType)
            {
                case OperationInProcess.Installing:
                    ShowSettingPane();
                    break;
                case OperationInProcess.Uninstalling:
                    ShowUninstallPane();
                    break;
            }

            //Ensure translations are registered
            InitLocalizationEngine();
        }

        private void InitLocalizationEngine()
        {
            // English is always registered first and kept as the fallback when the UI language has
            // no satellite dictionary.
            var csLocalizer = LANDETRO.Common.WPF.Localization.ResourcesSatelliteLocalizationDictionary.Create(System.Reflection.Assembly.GetExecutingAssembly(), new System.Globalization.CultureInfo("en"));

            var seed = new List<string>();
            seed.Add("en");

            LANDETRO.Common.WPF.Localization.LocalizationCore.RegisterDictionary(new System.Globalization.CultureInfo("en"), csLocalizer);

            var satellites = LANDETRO.Common.WPF.Localization.ResourcesSatelliteLocalizationDictionary.DiscoverSatellites();
            foreach (var dict in satellites)
            {
                seed.Add(dict.Culture.TwoLetterISOLanguageName);
                LANDETRO.Common.WPF.Localization.LocalizationCore.RegisterDictionary(dict.Culture, dict);
            }

            var lang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            // Only two-letter language names are compared, so "de-AT" uses a "de" satellite if one
            // was found.
            if (seed.Contains(lang))
                LANDETRO.Common.WPF.Localization.LocalizationCore.SwitchDictionary(new System.Globalization.CultureInfo(lang));
            else
                LANDETRO.Common.WPF.Localization.LocalizationCore.SwitchDictionary(new System.Globalization.CultureInfo("en"));
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null && btn.Content != null && Bootstrapper != null && Bootstrapper.Engine != null)
            {
                // Matches the button's displayed text, so this only reacts to the English
                // captions; localized captions fall through and do nothing.
                switch (btn.Content.ToString().ToUpperInvariant())
                {
                    case "INSTALL":                        
                        {                            
                            Bootstrapper.Engine.Plan(LaunchAction.Install);                              
                        }
                        break;
                    case "UNINSTALL":
                        {                            
                            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                        }
                        break;
                    case "QUIT":
                        Close();
                        break;
                }
            }
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            
        }
        public override void OnApplyComplete(WPFBootstrapperEventArgs<ApplyCompleteEventArgs> args)
        {
            if (IsValid<ApplyCompleteEventArgs>(args))
            {
                // Re-running detection after an apply with no result refreshes the package states,
                // so OnDetectComplete can show the completion pane.
                if (Result.None.Equals(args.Arguments.Result))
                {
                    args.Cancel = true;
                    Bootstrapper.Engine.Detect();
                }
            }
        }

        private void CheckForPreviousInstalles()

        {
            string currentInstalledBuild = GetInstallProperty("BUILD");
            // An empty BUILD variable makes Convert.ToInt32 return 0; a non-numeric value throws.
            int currentInstalledBuildValue = string.IsNullOrEmpty(currentInstalledBuild) ? 0 : Convert.ToInt32(currentInstalledBuild);

            // -1 means no client build was found in the registry, which counts as older than any
            // installed build.
            int clientBuildValue = -1;
            string clientBuild = ReadRegKey(DorneNixClientConfig, "BUILD");
            if (!string.IsNullOrEmpty(clientBuild))
                clientBuildValue = Convert.ToInt32(clientBuild);


            var installModeExists = ReadRegKeyExists(DorneNixClientConfig, "InstallMode");

            // The same build is already present, so the only offered action is removal.
            if (clientBuildValue == currentInstalledBuildValue)
            {
                //maybe uninstall
                InstallType = OperationInProcess.Uninstalling;
                ShowUninstallPane();
            }
            else if (clientBuildValue < currentInstalledBuildValue)
            {
                // An older client only blocks installation when its InstallMode value is also
                // present; without it the settings pane stays.
                if (installModeExists)
                {
                    ShowOldClientInstalled();
                }
            }


            // Checked last so that a running fax server overrides any pane chosen above.
            if (DornenixIsInstalled())
            {
                pane.Content = new DorneNixInstalledPane();
                ShowFinish();
            }


            InitComplete = true;
        }

        bool DornenixIsInstalled() 
        {
            // Detects the server only by a service named "fmserver"; the registry key for the
            // server is not consulted here.
            var fmService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "fmserver");
            return (fmService != null);
        }

        public override void OnDetectComplete(WPFBootstrapperEventArgs<DetectCompleteEventArgs> args)
        {
            // All() is true for an empty dictionary, so with no detected packages the product
            // counts as installed.
            IsInstalled = _packageStates.All(x => x.Value == PackageState.Present);
            if (!InitComplete)
            {
                CheckForPreviousInstalles();
                return;
            }

            // Completion panes appear only when the detected state matches the requested
            // operation; a mismatch leaves the progress text on screen.
            if (IsInstalled)
            {
                if (InstallType == OperationInProcess.Installing)
                {
                    pane.Content = new SetupCompletePane();
                    ShowFinish();
                }

            }
            else
            {
                if (InstallType == OperationInProcess.Uninstalling)
                {
                    pane.Content = new SetupUninstallCompletePane();
                    ShowFinish();
                }

            }
        }

        public override void OnDetectPackageComplete(WPFBootstrapperEventArgs<DetectPackageCompleteEventArgs> args)
        {
            if (IsValid<DetectPackageCompleteEventArgs>(args))
            {
                _packageStates[args.Arguments.PackageId] = args.Arguments.State;
            }
        }

        public override void OnExecuteMsiMessage(WPFBootstrapperEventArgs<ExecuteMsiMessageEventArgs> args)
        {
            if (IsValid<ExecuteMsiMessageEventArgs>(args))
            {
                // Shows the raw installer message text as the pane content, replacing any pane
                // shown before.
                pane.Content = args.Arguments.Message;
                
            }
        }

        public override void OnPlanComplete(WPFBootstrapperEventArgs<PlanCompleteEventArgs> args)
        {
            if (IsValid<PlanCompleteEventArgs>(args))
            {
                // A negative status is a failed plan, in which case Apply is never called and the
                // window stays on its current pane.
                if (args.Arguments.Status >= 0)
                {
                    if (Bootstrapper != null && Bootstrapper.Engine != null)
                    {
                        Bootstrapper.Engine.Apply(IntPtr.Zero);
                    }
                }
            }
        }

        #region Event Handlers

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        internal void SetInstallProperty(string key, string value)
        {
            try
            {
                // Failures are reported in a message box rather than thrown, so install continues
                // with whatever value was set before.
                Bootstrapper.Engine.StringVariables[key] = value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        internal string GetInstallProperty(string key)
        {
            try
            {
                // Returns an empty string for any lookup failure, including an unknown variable
                // name.
                return Bootstrapper.Engine.StringVariables[key];
            }
            catch {}
            return string.Empty;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void InstallClick(object sender, RoutedEventArgs e)
        {
            // Needs the settings pane, which only exists in install mode; the URL must be stored
            // before Plan so the engine sees it.
            SetInstallProperty("SERVERURL", _settingsPane.Model.ServerUrl);
            if (Bootstrapper != null && Bootstrapper.Engine != null)
            {
                Bootstrapper.Engine.Plan(LaunchAction.Install);   
                pane.Content = Installation.UI.Properties.Resources.Installing;
                DisableInstall();
                HideCancel();
            }
        }

        private void UnInstallClick(object sender, RoutedEventArgs e)
        {
            if (Bootstrapper != null && Bootstrapper.Engine != null)
            {
                DisableUnInstall();
                HideCancel();

                // Buttons are disabled before planning so a second click cannot start another
                // plan.
                Bootstrapper.Engine.Plan(LaunchAction.Uninstall); 
                pane.Content = "Uninstalling";
            }
        }

        private void FinishClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Bootstrapper != null && Bootstrapper.Engine != null)
                {
                    Close();                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion
        #region UI

        internal void EnableInstall()
        {
            InstallBtn.IsEnabled = true;
        }

        internal void DisableInstall()
        {
            InstallBtn.IsEnabled = false;
        }

        internal void DisableUnInstall()
        {
            UnInstallBtn.IsEnabled = false;
        }

        internal void ShowCancel() 
        {
            CancelBtn.Visibility = System.Windows.Visibility.Visible;
        }

        internal void HideCancel() 
        {
            CancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        internal void ShowFinish()
        {
            FinishBtn.Visibility = System.Windows.Visibility.Visible;
            InstallBtn.Visibility = System.Windows.Visibility.Hidden;
            CancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }
        internal void HideFinish(object sender, EventArgs e)
        {
            FinishBtn.Visibility = System.Windows.Visibility.Hidden; 
        }
        internal void ShowUninstall()
        {
            FinishBtn.Visibility = System.Windows.Visibility.Hidden;
            InstallBtn.Visibility = System.Windows.Visibility.Hidden;
            CancelBtn.Visibility = System.Windows.Visibility.Visible;
            UnInstallBtn.Visibility = System.Windows.Visibility.Visible;
        }


        void ShowAlreadyInstalled()
        {
            AlreadyInstalledPane p = new AlreadyInstalledPane();
            pane.Content = p;
            ShowFinish();
        }

        void ShowOldClientInstalled() 
        {
            OldPrinterClient p = new OldPrinterClient();
            pane.Content = p;
            ShowFinish();
        }

        void ShowSettingPane()
        {
            _settingsPane = new SettingsPane(this);
            pane.Content = _settingsPane;
            _settingsPane.InitialisePane();

            DataContext = _settingsPane.Model;
        }

        void ShowUninstallPane()
        {
            UninstallPane p = new UninstallPane();
            pane.Content = p;
            ShowUninstall();
        }
        #endregion

        bool Is64BitMachine() 
        {
            // Any non-empty VersionNT64 value means 64-bit; the value itself is never parsed.
            var is64Bit = GetInstallProperty("VersionNT64");
            if (string.IsNullOrEmpty(is64Bit))
                return false;
            return true;
        }

        #region Registry

        string ReadRegKey(string keyPath, string valueName)
        {
            try
            {                
                // Returns null both when the key or value is missing and when reading fails.
                if (!ReadRegKeyExists(keyPath, valueName))
                {
                    return null;
                }

                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    // The cast throws for non-string values such as DWORDs, and the catch then
                    // turns that into null.
                    string version = (string)subKey.GetValue(valueName);
                    return version;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The default empty name checks the key's default value, not just that the key exists.
        /// </summary>
        bool ReadRegKeyExists(string keyPath, string valueName = "")
        {
            try
            {
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    if (subKey.GetValue(valueName) == null)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        public enum OperationInProcess
        {
            Installing = 0,
            Uninstalling = 1,
            Changing = 2
        }
    }
}
