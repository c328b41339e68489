using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using LANDETRO.Common.WPF.Localization;

namespace LANDETRO.DorneNix.UploadFax
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string SettingFileName = "Settings.xml";

        private string _fullFilePath;

        private Settings _applicationSettings;

        /// <summary>
        /// Settings in the roaming application-data folder take precedence over the copy beside the
        /// executable.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string settingFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANDETRO", "FaxClient", MainWindow.SettingFileName);
            try
            {
                if (System.IO.File.Exists(settingFilePath))
                {
                    this._applicationSettings = this.GetSettings(settingFilePath);
                }
                else
                {
                    this._applicationSettings = this.GetSettings(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MainWindow.SettingFileName));
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed file in either location ends up here, and the window
                // closes before anything is uploaded.
                Trace.WriteLine(ex.ToString());
                base.Hide();
                new Error(Properties.Resources.SettingsNotFound).ShowDialog();
                base.Close();
                return;
            }
            // The converted fax file is the first argument after the program itself.
            string[] arguments = Environment.GetCommandLineArgs();
            this._fullFilePath = arguments.Length > 1 ? arguments[1] : string.Empty;
            if (!File.Exists(this._fullFilePath))
            {
                Error error = new Error(Properties.Resources.ConvertedFaxNotFound);
                base.Hide();
                error.ShowDialog();
                base.Close();
                return;
            }
            if (!this._applicationSettings.Server.EndsWith("/"))
            {
                this._applicationSettings.Server += "/";
            }
            // The upload runs off the UI thread so the window stays responsive; the file is
            // deleted even when the upload reported an error.
            Task.Factory.StartNew(delegate
            {
                this.Upload();
                if (File.Exists(this._fullFilePath))
                {
                    File.Delete(this._fullFilePath);
                }
            }).ContinueWith(delegate(Task task)
            {
                this.Close();
            }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// English is always registered as the fallback, and the UI culture is used only when a
        /// satellite dictionary exists for its two-letter language.
        /// </summary>
        private void InitLocalizationEngine()
        {
            ResourcesSatelliteLocalizationDictionary resourcesSatelliteLocalizationDictionary = ResourcesSatelliteLocalizationDictionary.Create(Assembly.GetExecutingAssembly(), new CultureInfo("en"));
            List<string> list = new List<string>();
            list.Add("en");
            LocalizationCore.RegisterDictionary(new CultureInfo("en"), resourcesSatelliteLocalizationDictionary);
            IEnumerable<ResourcesSatelliteLocalizationDictionary> enumerable = ResourcesSatelliteLocalizationDictionary.DiscoverSatellites();
            using (IEnumerator<ResourcesSatelliteLocalizationDictionary> enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ResourcesSatelliteLocalizationDictionary current = enumerator.Current;
                    list.Add(current.Culture.TwoLetterISOLanguageName);
                    LocalizationCore.RegisterDictionary(current.Culture, current);
                }
            }
            string twoLetterISOLanguageName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            if (list.Contains(twoLetterISOLanguageName))
            {
                LocalizationCore.SwitchDictionary(new CultureInfo(twoLetterISOLanguageName));
                return;
            }
            LocalizationCore.SwitchDictionary(new CultureInfo("en"));
        }

        public MainWindow()
        {
            this.InitializeComponent();
            this.InitLocalizationEngine();
            base.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
        }

        private Settings GetSettings(string file)
        {
            Settings result;
            using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
                // DTDs are refused and no external resources are resolved while reading the
                // settings file.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(fileStream, readerSettings))
                {
                    result = (Settings)xmlSerializer.Deserialize(xmlReader);
                }
            }
            return result;
        }

        private void ShowError(string message)
        {
            // Called from the background task, so the dialog is marshalled to the UI thread, and
            // the task waits until it is closed.
            this.Dispatcher.Invoke(new Action(() => new Error(message).ShowDialog()));
        }

        private void Upload()
        {
            string uri = this._applicationSettings.Server + "ClientPrinter/UploadFax";
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            UploadResult uploadResult = null;
            try
            {
                // The file bytes are sent unchanged as the request body, even though the content
                // type says JSON.
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    using (FileStream fileStream = new FileStream(this._fullFilePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] array = new byte[4096];
                        int count = 0;
                        while ((count = fileStream.Read(array, 0, array.Length)) != 0)
                        {
                            stream.Write(array, 0, count);
                        }
                    }
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(UploadResult));
                            uploadResult = (UploadResult)dataContractJsonSerializer.ReadObject(streamReader.BaseStream);
                        }
                    }
                    // A null reply or a false success shows UploadFailed; a transport or parse
                    // error is reported as a connection problem instead.
                    if (uploadResult != null && !uploadResult.Success)
                    {
                        this.ShowError(Properties.Resources.UploadFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                this.ShowError(Properties.Resources.ConnectionProblem);
                return;
            }
            if (uploadResult != null && uploadResult.Success)
            {
                Uri faxUri;
                // Only an absolute http or https address is passed to the shell, so Data cannot
                // start an arbitrary program or file.
                if (Uri.TryCreate(this._applicationSettings.Server + "Client/Index/" + uploadResult.Data, UriKind.Absolute, out faxUri)
                    && (faxUri.Scheme == Uri.UriSchemeHttp || faxUri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(faxUri.AbsoluteUri);
                }
                else
                {
                    this.ShowError(Properties.Resources.UploadFailed);
                }
            }
        }

        /// <summary>
        /// The window has no title bar, so dragging anywhere on it moves it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }
    }
}
