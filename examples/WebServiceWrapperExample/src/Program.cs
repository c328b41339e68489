using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.WebServiceWrapper;
using LANDETRO.DorneNix.WebServiceWrapper.Models;
using LANDETRO.FM.ML.WSAPI.FMDataContract;

namespace WebServiceWrapperExample
{
    /// <summary>
    /// Calls 015's Fax.SendFax and SMS.SendSMS against the web services of the WSAPI plug-in and
    /// prints what they return. Run it with the attendant (and its WSAPI plug-in) running.
    /// </summary>
    public static class Program
    {
        private const string Usage = @"usage: WebServiceWrapperExample.exe
  fax <url> <e-mail> <password> <fax number>[,<fax number>...] <cover text or -> [<attachment file>...]
  sms <url> <e-mail> <password> <sms number>[,<sms number>...] <message>
  (a recipient list of - sends to nobody; urls: http://localhost:8301/FMSendReceive, http://localhost:8302/FMSMSSendReceive)";

        public static int Main(string[] args)
        {
            // The six required arguments are mode, url, e-mail, password, recipients and text.
            // Attachment files after them are optional.
            if (args.Length < 6 || (args[0] != "fax" && args[0] != "sms"))
            {
                Console.WriteLine(Usage);
                return 2;
            }

            // The wrapper logs the exceptions it swallows; show them here.
            LogManager.RegisterLoggerFactory(category => (ILoggerBase)new ConsoleLogger());
            // Splitting does not trim, so "1, 2" keeps a leading space and "1,,2" yields an empty
            // number.
            string[] numbers = args[4] == "-" ? new string[0] : args[4].Split(',');
            Result result;
            if (args[0] == "fax")
            {
                List<UserDetails> recipients = numbers.Select(n => new UserDetails { FaxNumber = n }).ToList();
                // Each file is read whole into memory and sent under its name without the
                // directory. A missing file throws before anything is sent.
                List<FileData> files = args.Skip(6).Select(f => new FileData { Filename = Path.GetFileName(f), Data = File.ReadAllBytes(f) }).ToList();
                // "-" means no cover page.
                CoverPageDetailsModel cover = args[5] == "-" ? null : new CoverPageDetailsModel { Subject = "WebServiceWrapperExample", Content = args[5] };
                FaxResult faxResult = new Fax(args[1], LogManager.GetLogger("WebServiceWrapperExample")).SendFax(args[2], args[3], recipients, files, cover,
                    FaxPriority.Normal, FaxResolution.High, FaxSchedule.Immediate, null);
                // A null FaxJobIds is treated as no jobs.
                foreach (FaxJobID id in faxResult.FaxJobIds ?? new FaxJobID[0])
                {
                    Console.WriteLine("job {0} for {1}", id.FaxUID, id.Recipient);
                }
                result = faxResult;
            }
            else
            {
                result = new SMS(args[1], LogManager.GetLogger("WebServiceWrapperExample")).SendSMS(args[2], args[3], numbers, args[5]);
            }

            Console.WriteLine("result {0} ({1})", result.ErrorString, (int)result.Error);
            return result.Success ? 0 : 1;
        }

        /// <summary>
        /// Writes errors and warnings of the wrapper to the console.
        /// </summary>
        private class ConsoleLogger : ILoggerBase
        {
            /// <summary>
            /// Info and debug output is dropped; only errors, warnings and fatal messages reach the
            /// console.
            /// </summary>
            public void Info(string format, params object[] args) { }
            public void InfoForce(string format, params object[] args) { }
            public void Debug(string format, params object[] args) { }
            /// <summary>
            /// With no args, the format is printed as it is, so braces in a plain message are not
            /// read as placeholders.
            /// </summary>
            public void Error(string format, params object[] args) { Console.WriteLine("error: " + (args.Length == 0 ? format : string.Format(format, args))); }
            public void Warn(string format, params object[] args) { Console.WriteLine("warning: " + (args.Length == 0 ? format : string.Format(format, args))); }
            public void Fatal(string message) { Console.WriteLine("fatal: " + message); }
            public void Fatal(string format, params object[] args) { Console.WriteLine("fatal: " + string.Format(format, args)); }
        }
    }
}
