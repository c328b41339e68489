using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace LANDETRO.Common.WPF.Localization
{
    /// <summary>
    /// The texts of a program's string resources (its Properties.Resources) in one language: the neutral texts
    /// built into the program, or those of a satellite assembly (&lt;culture&gt;\&lt;program&gt;.resources.dll)
    /// beside it. A key missing in the satellite falls back to the neutral text.
    /// </summary>
    public class ResourcesSatelliteLocalizationDictionary : ILocalizationDictionary
    {
        private static Assembly _lastAssembly;

        private readonly ResourceManager _resourceManager;

        private ResourcesSatelliteLocalizationDictionary(ResourceManager resourceManager, CultureInfo culture)
        {
            this._resourceManager = resourceManager;
            this.Culture = culture;
        }

        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// The dictionary of assembly's string resources in culture. The assembly is remembered:
        /// DiscoverSatellites looks for its satellites.
        /// </summary>
        public static ResourcesSatelliteLocalizationDictionary Create(Assembly assembly, CultureInfo culture)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            _lastAssembly = assembly;
            return new ResourcesSatelliteLocalizationDictionary(new ResourceManager(GetBaseName(assembly), assembly), culture);
        }

        /// <summary>
        /// One dictionary per satellite assembly found beside the assembly last given to Create (the entry
        /// assembly when Create was not called): a subfolder named after a specific or neutral culture that holds
        /// &lt;assembly name&gt;.resources.dll.
        /// </summary>
        public static IEnumerable<ResourcesSatelliteLocalizationDictionary> DiscoverSatellites()
        {
            Assembly assembly = _lastAssembly ?? Assembly.GetEntryAssembly();
            List<ResourcesSatelliteLocalizationDictionary> result = new List<ResourcesSatelliteLocalizationDictionary>();
            if (assembly == null || string.IsNullOrEmpty(assembly.Location))
            {
                return result;
            }
            string folder = Path.GetDirectoryName(assembly.Location);
            string satelliteName = assembly.GetName().Name + ".resources.dll";
            ResourceManager resourceManager = new ResourceManager(GetBaseName(assembly), assembly);
            foreach (string subFolder in Directory.GetDirectories(folder))
            {
                if (!File.Exists(Path.Combine(subFolder, satelliteName)))
                {
                    continue;
                }
                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileName(subFolder));
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                if (culture.Equals(CultureInfo.InvariantCulture))
                {
                    continue;
                }
                result.Add(new ResourcesSatelliteLocalizationDictionary(resourceManager, culture));
            }
            return result;
        }

        public string Translate(string key)
        {
            string text = null;
            try
            {
                text = this._resourceManager.GetString(key, this.Culture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return text ?? key;
        }

        /// <summary>
        /// The program's Properties.Resources when it has them, else its first string resources.
        /// </summary>
        private static string GetBaseName(Assembly assembly)
        {
            const string suffix = ".resources";
            string[] names = assembly.GetManifestResourceNames().Where(n => n.EndsWith(suffix, StringComparison.Ordinal)).ToArray();
            string name = names.FirstOrDefault(n => n.EndsWith(".Properties.Resources" + suffix, StringComparison.Ordinal))
                ?? names.FirstOrDefault(n => !n.EndsWith(".g" + suffix, StringComparison.Ordinal));
            return name == null ? assembly.GetName().Name + ".Properties.Resources" : name.Substring(0, name.Length - suffix.Length);
        }
    }
}
