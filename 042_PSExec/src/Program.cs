#define TRACE
using System;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Microsoft.Win32;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;

namespace PSExec
{
    class PSExec
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    Trace.WriteLine("Error: No Parameters Passed");
                    return -1;
                }
                String cmd = args[0]+ " ";
                for (int index = 1; index < args.Length; index++)
                {
                    String parem = args[index];

                    // Arguments starting with '-' or ',' pass through unquoted so parameter names
                    // and comma-joined lists stay PowerShell syntax; an empty argument throws
                    // IndexOutOfRange here, which Main reports as -1.
                    if ((parem[0] != '-') && (parem[0] != ','))
                    {
                        parem = QuoteArgument(parem);
                    }

                    cmd = cmd + parem + " ";
                }

                PSInvoke pInvoker = null;

                if (IsExchange14())
                {
                    Trace.WriteLine("Info: invoking E14 cmdlet");
                    pInvoker = new PSInvokeE14();
                }
                else
                {
                    Trace.WriteLine("Info: invoking E12 cmdlet");
                    pInvoker = new PSInvokeE12();
                }
                return pInvoker.InvokeCommand(cmd);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error : " + ex.Message);
                return -1;
            }
        }

        private static String QuoteArgument(String value)
        {
            System.Text.StringBuilder quoted = new System.Text.StringBuilder("'");
            foreach (char c in value)
            {
                // Doubling a quote keeps it literal inside a single-quoted PowerShell string;
                // PowerShell also treats these typographic single quotes as quote marks, so they
                // are doubled too. Example: O'Neil becomes 'O''Neil'.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                {
                    // Append once here and once below, so each quote character ends up doubled.
                    quoted.Append(c);
                }
                quoted.Append(c);
            }
            quoted.Append('\'');
            return quoted.ToString();
        }

        static bool IsExchange14()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ExchangeServer\v14");

            // If not found try E15
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ExchangeServer\v15");
            }
            // Either the v14 or the v15 key selects the remote path; with neither present the
            // command goes through PSInvokeE12.
            return (regKey != null);
        }
    }

    abstract class PSInvoke
    {
        public abstract int InvokeCommand(string cmd);
    }

    partial class PSInvokeE12 : PSInvoke
    {
    }

    class PSInvokeE14 : PSInvoke
    {
        private const string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        static String EscapeLdapFilterValue(String value)
        {
            // Backslash must be replaced first, or the backslashes added by the later replacements
            // would be escaped again.
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        static String GetRemotePowershellURL()
        {
            string bestHostFQDN = "";
            String siteName;
            String domainName;
            using (ActiveDirectorySite site = ActiveDirectorySite.GetComputerSite())
            {
                // The forest name picks the server for the configuration search, so it runs across
                // the forest, not just the local domain.
                domainName = site.Domains[0].Forest.Name;

                using (DirectoryEntry entry = site.GetDirectoryEntry())
                {
                    // The site name is the last path segment after '/', compared against
                    // msExchServerSite in the filter below.
                    siteName = entry.Path.Substring(entry.Path.LastIndexOf('/') + 1);
                }
            }

            // Use LDAP for faster results, PowerShell is a bit slow with so many objects to parse.
            String confEntry;
            using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE"))
            {
                confEntry = rootDSE.Properties["configurationNamingContext"].Value.ToString();
            }
            using (DirectoryEntry searchRoot = new DirectoryEntry("LDAP://" + domainName + "/" + confEntry))
            {
                String filter = "(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)" +
                    "(msExchServerSite=" + EscapeLdapFilterValue(siteName) + "))";
                using (var directorySeacher = new DirectorySearcher(
                    searchRoot, filter, new string[] { "msexchcurrentserverroles", "networkaddress" },
                    SearchScope.Subtree))
                {
                    // Setting a page size makes the search page through results instead of
                    // stopping at the server's size limit.
                    directorySeacher.PageSize = 100;
                    using (SearchResultCollection distinguishedNames = directorySeacher.FindAll())
                    {
                        foreach (SearchResult rst in distinguishedNames)
                        {
                            // Assumes every matched server has msexchcurrentserverroles; a missing
                            // value throws and Main returns -1.
                            int roles = (int)(rst.Properties["msexchcurrentserverroles"][0]);
                            // Only servers with role bit 4 set are kept.
                            if ((roles & 4) != 0)
                            {
                                foreach (Object obj in rst.Properties["networkaddress"])
                                {
                                    String serverAddress = obj.ToString();
                                    if (serverAddress.StartsWith("ncacn_ip_tcp"))
                                    {
                                        // Skips the 13 characters of "ncacn_ip_tcp:", leaving the
                                        // host name. Later matches overwrite earlier ones, so the
                                        // last qualifying server in result order wins.
                                        bestHostFQDN = serverAddress.Substring(13);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // No matching server in this site is a hard failure, not a fallback to the local
            // machine.
            if (string.IsNullOrEmpty(bestHostFQDN))
            {
                throw new Exception("Failed to Locate CAS Exchange Server");
            }
            return "http://" + bestHostFQDN + "/Powershell" + "";
        }

        public override int InvokeCommand(string cmd)
        {
            String remotePsURL = GetRemotePowershellURL();
            Trace.WriteLine("Creating connection info: " + remotePsURL);
            
            // Use current credentials no need for alternate credentials
            PSCredential credentials = null;

            // Null credentials make the connection use the caller's own logon, which Kerberos then
            // authenticates.
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(remotePsURL), shellUri, credentials);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            // Create a RunSpace with the specified connection.
            Trace.WriteLine("Creating runspace...");
            Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
            Pipeline pipeLine = null;
            try
            {
                Trace.WriteLine("Info : Invoking Command : " + cmd);
                runSpace.Open();

                // Create a pipeline.
                Trace.WriteLine("Creating pipeline...");
                pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(cmd);
                // Output is discarded; only an exception marks failure, so errors a command writes
                // without throwing still return 0.
                pipeLine.Invoke();
            }
            catch (CmdletInvocationException IEx)
            {
                Trace.WriteLine("Error : CmdLet Invocation Exception : " + IEx.Message);
                return -1;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error : CmdLet Invocation Exception : " + ex.Message);
                return -1;
            }
            finally
            {
                // Close and dispose the runspace.
                runSpace.Dispose();
                runSpace = null;
                // The pipeline is null when Open or CreatePipeline threw, so it is disposed only
                // if it was created.
                if (pipeLine != null)
                {
                    pipeLine.Dispose();
                    pipeLine = null;
                }
            }
            Trace.WriteLine("Info: Command Invoked Successfully");
            return 0;
        }
    }
}
