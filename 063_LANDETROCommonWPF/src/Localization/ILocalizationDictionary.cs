using System.Globalization;

namespace LANDETRO.Common.WPF.Localization
{
    /// <summary>
    /// The texts of one language, looked up by key.
    /// </summary>
    public interface ILocalizationDictionary
    {
        CultureInfo Culture { get; }

        /// <summary>
        /// The text for key in this dictionary's language; the key itself when no text is found.
        /// </summary>
        string Translate(string key);
    }
}
