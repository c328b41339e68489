using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace LANDETRO.Common.WPF.Localization
{
    /// <summary>
    /// The program's registered dictionaries, one per culture, and the one in use. Registering a culture again
    /// replaces its dictionary.
    /// </summary>
    public static class LocalizationCore
    {
        private static readonly object _lock = new object();

        private static readonly Dictionary<string, ILocalizationDictionary> _dictionaries = new Dictionary<string, ILocalizationDictionary>(StringComparer.OrdinalIgnoreCase);

        private static ILocalizationDictionary _current;

        public static void RegisterDictionary(CultureInfo culture, ILocalizationDictionary dictionary)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            lock (_lock)
            {
                _dictionaries[culture.Name] = dictionary;
                if (_current == null)
                {
                    _current = dictionary;
                }
            }
        }

        /// <summary>
        /// Makes the dictionary registered for culture the current one and culture the thread's UI culture.
        /// A culture without a dictionary (e.g. "de-AT") uses its neutral culture's ("de").
        /// </summary>
        public static void SwitchDictionary(CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            lock (_lock)
            {
                ILocalizationDictionary dictionary;
                if (!_dictionaries.TryGetValue(culture.Name, out dictionary)
                    && (culture.IsNeutralCulture || !_dictionaries.TryGetValue(culture.TwoLetterISOLanguageName, out dictionary)))
                {
                    throw new ArgumentException("No dictionary is registered for culture '" + culture.Name + "'.", "culture");
                }
                _current = dictionary;
            }
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The dictionary in use: the last switched to, else the first registered.
        /// </summary>
        public static ILocalizationDictionary GetCurrentDictionary()
        {
            lock (_lock)
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("No localization dictionary is registered.");
                }
                return _current;
            }
        }
    }
}
