using System.Resources;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Reporting.Mailer
{
    /// <summary>
    /// Helper class
    /// </summary>
    public static class Helper
    {

        public static string GetResourceString(string keyName)
        {
            // A new ResourceManager is built on every call, so each lookup pays its setup cost;
            // lookups use the current UI culture and return null when the key is missing.
            ResourceManager resources = new ResourceManager(typeof(LANDETRO.DorneNix.Reporting.Mailer.Strings));
            return resources.GetString(keyName);

        }
    }
}
