using System;
using LANDETRO.DorneNix.Archiving.ArchiveDB;

namespace ArchiveDBExample
{
    /// <summary>
    /// Calls 024's COM class ArchiveDB from C#, as the archiving setup screens do through COM, and
    /// prints what it returns.
    /// </summary>
    public static class Program
    {
        private static readonly string Usage = @"usage: ArchiveDBExample.exe <create|test|check> <type> <database> [user] [password] [server]
  create   creates the store (Firebird: the database file; SQL Server: the database on the server)
  test     opens the store
  check    opens the store, then checks its schema version and schema
types: " + string.Join(", ", Enum.GetNames(typeof(LANDETRO.DorneNix.Common.EnumDataStoreType)));

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            // Enum.Parse ignores case and also accepts a number. An unknown name throws
            // ArgumentException, which nothing here catches.
            int type = (int)Enum.Parse(typeof(LANDETRO.DorneNix.Common.EnumDataStoreType), args[1], true);
            // When the optional arguments are left out, the user is LANDETRO and the password and
            // server are empty.
            string user = args.Length > 3 ? args[3] : "LANDETRO";
            string password = args.Length > 4 ? args[4] : "";
            string server = args.Length > 5 ? args[5] : "";

            ArchiveDB archive = new ArchiveDB();
            bool result;
            switch (args[0])
            {
                case "create":
                    // CreateDatabase takes the server from an earlier TestDatabase call.
                    archive.TestDatabase(type, args[2], user, password, server);
                    result = archive.CreateDatabase(type, args[2], user, password, server);
                    break;
                case "test":
                    result = archive.TestDatabase(type, args[2], user, password, server);
                    break;
                case "check":
                    // && short-circuits, so CheckSchema runs only after the store has opened.
                    result = archive.TestDatabase(type, args[2], user, password, server) && archive.CheckSchema();
                    break;
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }

            Console.WriteLine("{0} {1}: {2}", args[0], args[2], result);
            if (!result)
            {
                Console.WriteLine("last error: {0}", archive.GetLastError());
            }
            // Exit codes are 0 for success, 1 for failure and 2 for a usage error.
            return result ? 0 : 1;
        }
    }
}
