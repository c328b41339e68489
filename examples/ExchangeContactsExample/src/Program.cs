using System;
using Exchange.COM;
using LANDETRO.DorneNix.AddressBook;

namespace ExchangeContactsExample
{
    /// <summary>
    /// Calls 003's COM class PublicContacts from C#, as a native caller would through COM, and prints
    /// what it returns. Without the real Exchange the Exchange stand-in answers (store folder:
    /// EWS_STANDIN_STORE, else ews-standin in the temp folder).
    /// </summary>
    public static class Program
    {
        private const string Usage = @"usage: ExchangeContactsExample.exe <server | auto> <user e-mail> <password> <command>
  folders [<folder id>]                  lists the subfolders of a public folder (no id: the root)
  contact <folder path> <e-mail | name>  prints the contact of a public folder (path like Sales\Customers)
  test <folder path>                     tests a public contact folder (0 ok, 1 network, 2 authentication, 3 other)
  discover                               prints the Exchange server that autodiscovery finds for the user
server ""auto"": the server is found by autodiscovery and the password is not used";

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            PublicContacts contacts = new PublicContacts();
            bool auto = args[0] == "auto";
            // With "auto", the server is passed as null. The password is still passed, though the
            // usage says it is not used.
            if (!contacts.Init(auto, args[1], auto ? null : args[0], args[2]))
            {
                Console.WriteLine("init failed: {0}", contacts.GetLastError());
                return 1;
            }

            switch (args[3])
            {
                case "folders":
                    IPublicFolder[] folders = contacts.GetSubContactsFoldersOfPublicFolder(args.Length > 4 ? args[4] : "");
                    // null means the call failed. An empty array is a success and prints "0
                    // folders".
                    if (folders == null)
                    {
                        Console.WriteLine("failed: {0}", contacts.GetLastError());
                        return 1;
                    }
                    foreach (IPublicFolder folder in folders)
                    {
                        Console.WriteLine("folder {0} \"{1}\" subfolders {2} contacts folder {3}", folder.Id, folder.DisplayName, folder.ChildrenCount, folder.IsContactFolder);
                    }
                    Console.WriteLine("{0} folders", folders.Length);
                    break;
                case "contact":
                    // Needs six arguments (folder path and key), but only four are checked above.
                    // With fewer, indexing throws IndexOutOfRangeException.
                    IPersonalInfo info = contacts.GetContact(args[4], args[5]);
                    if (info == null)
                    {
                        Console.WriteLine("not found");
                        return 1;
                    }
                    Console.WriteLine("contact \"{0}\" first \"{1}\" last \"{2}\" company \"{3}\" department \"{4}\" fax \"{5}\" voice \"{6}\" e-mail \"{7}\"",
                        info.displayname, info.firstname, info.lastname, info.company, info.department, info.faxnumber, info.voicenumber, info.emailaddress);
                    break;
                case "test":
                    // Prints the code (0 to 3, as in the usage). The exit code stays 0 whatever
                    // the code is.
                    Console.WriteLine("test {0}", contacts.TestPublicContactFolder(args.Length > 4 ? args[4] : ""));
                    break;
                case "discover":
                    // Takes the e-mail in args[1]. The server and password positions must still be
                    // filled, since four arguments are required.
                    Console.WriteLine("server {0}", contacts.TestAutoDiscovery(args[1]));
                    break;
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }

            // Failures have already returned 1 and usage errors 2.
            return 0;
        }
    }
}
