// Stand-in for the maker's archiver web service (MArc), not the real thing: a console host for it.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using MArc.Web.Services.Base;

namespace MArc.StandIn
{
    /// <summary>
    /// Publishes FaxArchiveAssistant over BasicHttpBinding until Ctrl+C.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// MArc.StandIn.Host.exe &lt;url&gt; &lt;store folder&gt; &lt;user&gt; &lt;password&gt; [chunk bytes] [plain]
        /// The url is the one of the archive connection (url;user;password): the service listens where the
        /// client calls, at the url without its trailing '/' followed by /_services/FaxArchiveAssistant.svc
        /// (/_services/FaxArchiveAssistantHttps.svc for https). "plain" asks clients not to encode the messages.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: MArc.StandIn.Host.exe <url> <store folder> <user> <password> [chunk bytes] [plain]");
                return 2;
            }

            bool ssl = args[0].StartsWith("https");
            string address = args[0].TrimEnd('/') + (ssl ? "/_services/FaxArchiveAssistantHttps.svc" : "/_services/FaxArchiveAssistant.svc");
            int chunkSize = args.Length > 4 ? int.Parse(args[4]) : 256 * 1024;
            bool encode = !(args.Length > 5 && args[5] == "plain");
            FaxArchiveAssistant service = new FaxArchiveAssistant(Path.GetFullPath(args[1]), args[2], args[3], chunkSize, encode);

            BasicHttpBinding binding = new BasicHttpBinding(ssl ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            if (ssl)
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            // A chunk travels base64 in the SOAP body: allow the chunk size with room to spare.
            binding.MaxReceivedMessageSize = Math.Max(65536L, chunkSize * 2L + 65536L);
            binding.ReaderQuotas.MaxArrayLength = (int)binding.MaxReceivedMessageSize;

            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (ServiceHost host = new ServiceHost(service))
            {
                host.AddServiceEndpoint(typeof(IFaxArchiveAssistant), binding, new Uri(address));
                host.Open();
                Console.WriteLine("Listening at {0}, storing into {1}", address, Path.GetFullPath(args[1]));
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
                host.Close();
            }
            return 0;
        }
    }
}
