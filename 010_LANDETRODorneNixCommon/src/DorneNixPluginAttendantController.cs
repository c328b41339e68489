using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace LANDETRO.DorneNix.Common
{
    public static class DorneNixPluginAttendantController
    {
        /// <summary>
        /// Enables or disables the attendant plugin with the given path.
        /// </summary>
        /// <param name="pluginPath">The plugin path.</param>
        /// <param name="state">if set to <c>true</c> the plugin is enabled.</param>
        public static void ChangePluginState(string pluginPath, bool state)
        {
            string settingsFile = FMDirectory.GetRootDirectory();
            settingsFile += "asettings.xml";
            if (!File.Exists(settingsFile))
                throw new FileNotFoundException("SVC attendant settings file not found.", settingsFile);

            XDocument document;
            // DTDs are ignored and external resolution is off, so the settings file cannot pull in
            // outside content.
            XmlReaderSettings readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (XmlReader reader = XmlReader.Create(settingsFile, readerSettings))
            {
                document = XDocument.Load(reader);
            }

            XElement pluginElement = null;
            foreach (XElement root in document.Elements())
            {
                foreach (XElement plugin in root.Elements())
                {
                    foreach (XElement property in plugin.Elements())
                    {
                        if (property.Name == "Path" && property.Value == pluginPath)
                        {
                            pluginElement = plugin;
                            // This break leaves only the innermost loop. Scanning continues, so a
                            // later plugin with the same path overrides the earlier match.
                            break;
                        }
                    }
                }
            }

            if (pluginElement == null)
                throw new ArgumentException(string.Format("Did not find plugin with supplied ID [{0}]", pluginPath));

            if (state)
                pluginElement.Attribute("Enabled").Value = "true";
            else
                pluginElement.Attribute("Enabled").Value = "false";

            // Rewrites the whole file. Whitespace dropped while reading is not restored.
            document.Save(settingsFile);
        }
    }
}
