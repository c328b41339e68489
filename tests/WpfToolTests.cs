using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.DorneNix.UploadFax;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The parts of the WPF tools that load under Mono without WPF: UploadFax's settings and texts, and
    /// the localization of LANDETRO.Common.WPF.
    /// </summary>
    public class WpfToolTests
    {
        [Fact]
        public void UploadFaxReadsItsServerSettingAndItsTexts()
        {
            Settings settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(new StringReader("<Settings><Server>http://fax.local/</Server></Settings>"));
            ILocalizationDictionary texts = ResourcesSatelliteLocalizationDictionary.Create(typeof(Settings).Assembly, new CultureInfo("en"));

            Assert.Equal("http://fax.local/", settings.Server);
            Assert.Equal("The fax could not be uploaded to the server.", texts.Translate("UploadFailed"));
            Assert.Equal("NoSuchText", texts.Translate("NoSuchText"));
        }

        [Fact]
        public void SwitchingFallsBackToTheLanguageAndRefusesAnUnknownOne()
        {
            ILocalizationDictionary english = ResourcesSatelliteLocalizationDictionary.Create(typeof(Settings).Assembly, new CultureInfo("en"));
            ILocalizationDictionary german = ResourcesSatelliteLocalizationDictionary.Create(typeof(Settings).Assembly, new CultureInfo("de"));
            LocalizationCore.RegisterDictionary(english.Culture, english);
            LocalizationCore.RegisterDictionary(german.Culture, german);
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                LocalizationCore.SwitchDictionary(new CultureInfo("de-AT"));

                Assert.Same(german, LocalizationCore.GetCurrentDictionary());
                Assert.Equal("de-AT", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Throws<ArgumentException>(() => LocalizationCore.SwitchDictionary(new CultureInfo("fr")));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }
}
