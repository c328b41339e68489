using System;
using LANDETRO.DorneNix.Common;
using Mono.Unix;
using Mono.Unix.Native;

namespace ML.Svc.Attendant
{
    /// <summary>
    /// The attendant service (fmatt): runs the plug-ins and WCF services of asettings.xml until it
    /// gets SIGINT (Ctrl+C) or SIGTERM.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the attendant in the root folder of the registry, waits for the signal, stops it.
        /// </summary>
        public static void Main()
        {
            // The plug-ins use paths relative to the root folder.
            string root = FMDirectory.GetRootDirectory();
            Environment.CurrentDirectory = root;

            Attendant attendant = new Attendant(root);
            attendant.Start();
            Console.WriteLine("Attendant started; stop it with Ctrl+C or SIGTERM.");

            UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            attendant.Stop();
            Console.WriteLine("Attendant stopped.");
        }
    }
}
