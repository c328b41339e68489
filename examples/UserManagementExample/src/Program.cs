using System;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.COM;

namespace UserManagementExample
{
    /// <summary>
    /// Calls 045's COM class FMUserManagement from C#, as a native caller would through COM, and
    /// prints what it returns. Run it with the attendant (and its directory) running.
    /// </summary>
    public static class Program
    {
        private static readonly string Usage = @"usage: UserManagementExample.exe
  create <user name> <e-mail> <password> <permission set>   creates a user, prints its id
  find mail <e-mail> | find id <id>                         prints the user
  auth <user name or e-mail> <password>                     prints whether it is authenticated
  grant <id> <permission set> | revoke <id> <permission set> prints the permissions after it
  list <permission set>                                     prints the objects that hold the set
  delete <id>                                               deletes the user
permission sets: " + string.Join(", ", Enum.GetNames(typeof(FMPermissionSet)));

        public static int Main(string[] args)
        {
            // Only two arguments are checked. create needs five and find, auth, grant and revoke
            // need three. A missing one throws IndexOutOfRangeException, which the catch below
            // does not cover.
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            FMUserManagement um = new FMUserManagement();
            try
            {
                switch (args[0])
                {
                    case "create":
                        // The display name is set to the user name.
                        FMUserEx user = new FMUserEx { UserName = args[1], EmailAddress = args[2], DisplayName = args[1], Password = args[3] };
                        Console.WriteLine("created {0}", um.CreateFMUser(user, Set(args[4])));
                        break;
                    case "find":
                        // Any word other than "mail" falls through to the lookup by id.
                        Print(args[1] == "mail" ? um.SearchForFMUser(FMSearchType.EmailAddress, args[2]) : um.GetFMUser(args[2]));
                        break;
                    case "auth":
                        FMIdentity identity = um.Authenticate(args[1], args[2]).FMIdentity;
                        Console.WriteLine("authenticated {0} {1} permissions {2}", identity.IsAuthenticated, identity.Guid, identity.Permissions);
                        break;
                    case "grant":
                        um.AddFMObject(args[1], Set(args[2]));
                        // Reads the permissions back, so the output is the resulting set rather
                        // than the requested one.
                        Console.WriteLine("permissions {0}", um.GetFMObjectPermissions(args[1]));
                        break;
                    case "revoke":
                        um.RemoveFMObjectPermission(args[1], Set(args[2]));
                        Console.WriteLine("permissions {0}", um.GetFMObjectPermissions(args[1]));
                        break;
                    case "list":
                        foreach (FMObject found in um.GetFMObjects(Set(args[1])))
                        {
                            Console.WriteLine("{0} {1} {2}", found.ObjectGuid, found.ObjectType, found.EmailAddress);
                        }
                        break;
                    case "delete":
                        um.DeleteFMUser(args[1]);
                        Console.WriteLine("deleted {0}", args[1]);
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }

                return 0;
            }
            catch (FMUserManagementException e)
            {
                // X8 prints the HResult as unsigned hex, e.g. -2147467259 becomes 0x80004005.
                Console.WriteLine("error 0x{0:X8}: {1}", e.HResult, e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Ignores case. A comma-separated list such as "a,b" is parsed as the bitwise OR of the
        /// named values. An unknown name throws ArgumentException, which the catch in Main does not
        /// cover.
        /// </summary>
        private static FMPermissionSet Set(string names)
        {
            return (FMPermissionSet)Enum.Parse(typeof(FMPermissionSet), names, true);
        }

        private static void Print(FMUser user)
        {
            // A null user prints "not found".
            Console.WriteLine(user == null ? "not found" : string.Format("user {0} {1} {2} {3}", user.ObjectGuid, user.UserName, user.EmailAddress, user.ObjectType));
        }
    }
}
