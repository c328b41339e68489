// Stand-in for a message of the fax server's MiddleMan (an MSMQ message carrying a property bag); not the
// real thing. A message is one XML file in a queue folder, one element per property:
//   <message>
//     <commandid type="int">0</commandid>
//     <recipients>alice;bob</recipients>
//   </message>
// The element name is the property name; type="int" gives an int, no type (or type="string") a string.
// Committing deletes the file; aborting with action 1 moves it to the recovery queue folder when the
// reader that handed it out has one, else leaves it where it is to be read again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LANDETRO.ML.MiddleMan;

namespace MiddleMan.StandIn
{
    /// <summary>
    /// One received message: its file, the properties read from it when the transaction begins, and
    /// the enumeration over them.
    /// </summary>
    public class QueueMessage : IMiddleManRxMessage, IMiddleManPropertyBagEnum
    {
        private readonly string m_file;
        private readonly string m_recoveryDir;
        private readonly Action<string> m_release;
        private List<KeyValuePair<string, object>> m_properties = new List<KeyValuePair<string, object>>();
        private int m_next;

        /// <summary>
        /// recoveryDir is where an abort moves the file (null: it stays); release is told the file
        /// once the transaction ends (may be null).
        /// </summary>
        internal QueueMessage(string file, string recoveryDir, Action<string> release)
        {
            m_file = file;
            m_recoveryDir = recoveryDir;
            m_release = release;
        }

        /// <summary>
        /// Reads the properties from the file; a file that is not a message throws.
        /// </summary>
        public void ReceiveTransBegin()
        {
            m_properties = XDocument.Load(m_file).Root.Elements().Select(e => new KeyValuePair<string, object>(e.Name.LocalName, ParseValue(e))).ToList();
            m_next = 0;
        }

        public void ReceiveTransCommit()
        {
            try
            {
                File.Delete(m_file);
            }
            finally
            {
                Release();
            }
        }

        public void ReceiveTransAbort(int optAbortAction)
        {
            try
            {
                if (optAbortAction == 1 && m_recoveryDir != null)
                {
                    string target = Path.Combine(m_recoveryDir, Path.GetFileName(m_file));
                    if (File.Exists(target))
                        target = Path.Combine(m_recoveryDir, Path.GetFileNameWithoutExtension(m_file) + "-" + Guid.NewGuid().ToString("N") + ".xml");
                    File.Move(m_file, target);
                }
            }
            finally
            {
                Release();
            }
        }

        public void Reset()
        {
            m_next = 0;
        }

        /// <summary>
        /// Gives the next property, or an empty name and a null value after the last.
        /// </summary>
        public void Next(out string pszPropName, out object pVarPropValue)
        {
            if (m_next < m_properties.Count)
            {
                pszPropName = m_properties[m_next].Key;
                pVarPropValue = m_properties[m_next].Value;
                m_next++;
            }
            else
            {
                pszPropName = string.Empty;
                pVarPropValue = null;
            }
        }

        private static object ParseValue(XElement element)
        {
            string type = (string)element.Attribute("type") ?? "string";
            switch (type.ToLowerInvariant())
            {
                case "int": return int.Parse(element.Value.Trim(), CultureInfo.InvariantCulture);
                case "string": return element.Value;
                default: throw new FormatException("Unknown property type '" + type + "' of " + element.Name.LocalName);
            }
        }

        private void Release()
        {
            if (m_release != null)
                m_release(m_file);
        }
    }
}
