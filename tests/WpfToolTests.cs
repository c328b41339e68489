using System;
using System.Globalization;
using System.Threading;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.DorneNix.UploadFax;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The part of the WPF tools that loads under Mono without WPF: the localization of LANDETRO.Common.WPF,
    /// over UploadFax's texts.
    /// </summary>
    public class WpfToolTests
    {
        [Fact]
        public void SwitchingFallsBackToTheLanguageAndRefusesAnUnknownOne()
        {
            ILocalizationDictionary english = ResourcesSatelliteLocalizationDictionary.Create(typeof(Settings).Assembly, new CultureInfo("en"));
            ILocalizationDictionary german = ResourcesSatelliteLocalizationDictionary.Create(typeof(Settings).Assembly, new CultureInfo("de"));
            LocalizationCore.RegisterDictionary(english.Culture, english);
            LocalizationCore.RegisterDictionary(german.Culture, german);
            // Kept so the switch does not leak into other tests on this thread.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Only the neutral "en" and "de" dictionaries are registered, so the specific
                // "de-AT" must resolve to its parent language.
                LocalizationCore.SwitchDictionary(new CultureInfo("de-AT"));

                Assert.Same(german, LocalizationCore.GetCurrentDictionary());
                // The thread takes the requested specific culture, not the neutral one whose
                // dictionary was chosen.
                Assert.Equal("de-AT", Thread.CurrentThread.CurrentUICulture.Name);
                // Nothing is registered for "fr", so switching to it must throw.
                Assert.Throws<ArgumentException>(() => LocalizationCore.SwitchDictionary(new CultureInfo("fr")));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }
}
