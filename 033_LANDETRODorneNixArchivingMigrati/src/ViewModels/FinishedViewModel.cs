using System.Windows;
using System.Windows.Input;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.Common.WPF.MVVM;
using LANDETRO.DorneNix.Archiving.Migration.Core;

namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.ViewModels
{
    /// <summary>
    /// The outcome shown by the last page: which job failed (the migration or the schema upgrade)
    /// and why.
    /// </summary>
    public class FinishedViewModel : SimpleViewModelBase
    {
        private readonly bool _schemaUpgrade;

        public FinishedViewModel(MigrationErrors error, bool schemaUpgrade)
        {
            this.Error = error;
            this._schemaUpgrade = schemaUpgrade;
        }

        public MigrationErrors Error { get; private set; }

        /// <summary>
        /// The migration's failure heading; empty after a schema upgrade.
        /// </summary>
        public string MigrationFailedText
        {
            get { return this._schemaUpgrade ? string.Empty : LocalizationCore.GetCurrentDictionary().Translate("TextMigrationFailed"); }
        }

        /// <summary>
        /// The schema upgrade's failure heading; empty after a migration.
        /// </summary>
        public string UpgradeFailedText
        {
            get { return this._schemaUpgrade ? LocalizationCore.GetCurrentDictionary().Translate("TextUpgradeFailed") : string.Empty; }
        }

        /// <summary>
        /// The user's text for the error.
        /// </summary>
        public string ErrorText
        {
            get { return Statics.Stringify(this.Error); }
        }

        public string CloseText
        {
            get { return LocalizationCore.GetCurrentDictionary().Translate("TextClose"); }
        }

        /// <summary>
        /// Ends the wizard.
        /// </summary>
        public ICommand Close
        {
            get { return new DelegateCommand<object>(o => Application.Current.Shutdown()); }
        }
    }
}
