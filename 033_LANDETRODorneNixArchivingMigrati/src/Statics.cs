using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.Model;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.Common.WPF.Navigation;
using LANDETRO.DorneNix.Archiving.Migration.Core;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using System.IO;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using System.Windows;

using System.Windows.Forms;

namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp
{
    /// <summary>
    /// State shared by every wizard page. It holds the two connections that the models read
    /// directly.
    /// </summary>
    public static class Statics
    {
        //Name of the region that will be managed by the PageSwitcher
        public const string MainRegion = "MainRegion";

        public static ILogger Logger = null;

        public static LANDETRO.Common.WPF.Navigation.NavigationViewModel MainRegionVM = null;

        public static bool CommandLineMode = false;

        public static ObservableConnection SourceConnection { get; set; }
        public static ObservableConnection DestinatonConnection { get; set; }

        /// <summary>
        /// Makes sure both connections exist before any page uses them.
        /// </summary>
        static Statics()
        {
            Reset();
        }

        public static void Reset()
        {
            SourceConnection = new ObservableConnection(ModelMode.SourceMode);
            DestinatonConnection = new ObservableConnection(ModelMode.DestinationMode);
        }

        /// <summary>
        /// The file must exist, because FileInfo.Length throws otherwise. Whole megabytes are
        /// rounded down, with a floor of 1, so 500 KB gives 1 and 2.5 MB gives 2.
        /// </summary>
        public static long GetFileAproxMBLength(string path)
        {
            FileInfo f = new FileInfo(path);

            var l = f.Length;

            if (l > 0)
                l /= 1024 * 1024;
            if (l <= 0)
                l = 1;

            return(l);
        }

        /// <summary>
        /// Several codes share one user message. Codes not listed here fall back to the enum name.
        /// </summary>
        public static string Stringify(MigrationErrors error)
        {
            switch (error)
            {
                case MigrationErrors.GenericError: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorGeneric"));
                case MigrationErrors.InvalidSchema: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorInvalidSchema")); 
                case MigrationErrors.InvalidConnectionString: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorDestinationFailed")); 
                case MigrationErrors.InvalidDestinationConnection: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorDestinationFailed")); 
                case MigrationErrors.InvalidSourceConnection: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorSourceFailed")); 
                case MigrationErrors.CreateCacheFailed: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorCreateCacheFailed")); 
                case MigrationErrors.MigrationCancelled: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorMigrationCancelled")); 
                case MigrationErrors.FirebirdNoSpace: return(LocalizationCore.GetCurrentDictionary().Translate("ErrorFireBirdNoSpace")); 
                default: return (error.ToString());
            }
        }

        public static string Stringify(EnumDataStoreType store)
        {
            switch (store)
            {
                case EnumDataStoreType.MSAccess: return("Microsoft Access"); 
                case EnumDataStoreType.FireBird: return("Firebird");
                case EnumDataStoreType.MSSQL: return("Microsoft SQL");
                case EnumDataStoreType.MArc: return("LANDETRO Archiver");
                default: return (store.ToString());
            }
        }

        public delegate void DisableNotify();

        public delegate void EnableNotify(string text);

        public delegate void Loading(bool state);

        public static EnableNotify enableNotifcation;
        public static DisableNotify disableNotfication;
        
        public static Loading loadingNotification;
    }
}
