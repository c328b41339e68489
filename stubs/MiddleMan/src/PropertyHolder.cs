// Stand-in for propHold.dll's property holder (CreatePropertyHolder), which 018 fills with the MiddleMan
// configuration; not the real thing. 018 creates it by type name instead of through the native call.
using System;
using System.Collections.Generic;
using System.IO;
using LANDETRO.ML.MiddleMan;
using Microsoft.Win32;

namespace MiddleMan.StandIn
{
    /// <summary>
    /// A property bag that keeps the values written to it, by name (case-insensitive), for the
    /// stand-in readers it is handed to.
    /// </summary>
    public class PropertyHolder : IPropertyBag
    {
        private const string PROP_REGROOT = "http://middleman/Regroot";
        private const string PROP_MIDMANDIR = "http://middleman/MidManDir";

        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void Write(string pszPropName, ref object pVar)
        {
            m_values[pszPropName] = pVar;
        }

        public void Read(string pszPropName, ref object pVar, object pErrorLog)
        {
            pVar = Read(pszPropName);
        }

        /// <summary>
        /// The value written under the name, or null when none was.
        /// </summary>
        internal object Read(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// The MiddleMan folder that holds the queue folders: MidManDir as it is when rooted, else
        /// under the product root (the PATH value of the registry key in Regroot, under HKLM).
        /// </summary>
        internal string MidManDir()
        {
            string dir = Convert.ToString(Read(PROP_MIDMANDIR));
            if (Path.IsPathRooted(dir))
                return dir;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Convert.ToString(Read(PROP_REGROOT)).TrimEnd('\\'), false))
            {
                if (key == null)
                    throw new InvalidOperationException("MiddleMan registry root not found: " + Read(PROP_REGROOT));
                return Path.Combine(Convert.ToString(key.GetValue("PATH", string.Empty)), dir);
            }
        }
    }
}
