using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace FCAdmin
{
    /// <summary>
    /// The trace category passed with every message is this log name. Where the text ends up
    /// depends on the trace listeners configured for the process.
    /// </summary>
    class FCAdmin{
        const string fileName = "FCAdmin.log";
        /// <summary>
        /// Entry Point of the Executable
        /// </summary>
        /// <param name="args">Command Line arguments</param>
        /// <returns>Returns 0 on success, and other on failure</returns>
        static int Main(string[] args)
		{
			try
			{
                if (args.Length == 0) {
                    Trace.WriteLine("Error: No Parameters Passed", fileName);
                    return 0;
                }
                // Initialize variables.
                string commandLine = "";
                string addressSpaces = "";
                string enable = "";
                string dropFolderPath = "";
                string foreignConnectorName = "";
                ForeignConnector.ForeignConnector foreignConnectorBusinessLogic = null;

                // The first argument must be the command flag. Its letter is only checked against
                // the known commands after parsing, so an unknown flag still goes through option
                // parsing and the name check first.
                if (args[0].StartsWith("-"))
                {
                    commandLine = args[0];
                }
                else
                {
                    Trace.WriteLine("Error: Invalid input..." + args[0] + " is not a valid command", fileName);
                    return -1;
                }

                // Option parsing starts after the command. An argument that does not begin with
                // '-' is skipped unless it was consumed as the value of the option before it.
                for (int i = 1; i < args.Length; i++)
                {
                    String input = args[i];
                    Trace.WriteLine(input, fileName);
                    // An empty argument makes input[0] throw. That is caught below and gives -1.
                    if (input[0] == '-')
                    {
                        // Option names are case-insensitive, but their values are kept exactly as
                        // typed. A repeated option keeps its last value.
                        switch (input.ToLowerInvariant())
                        {
                            case "-addressspaces":
                                // Each option takes the next argument as its value. If an option
                                // is the last argument, args[i] throws, and the outer catch turns
                                // that into -1.
                                i++;
                                addressSpaces = args[i];
                                break;
                            case "-enable":
                                i++;
                                enable = args[i];
                                break;
                            case "-dropfolderpath":
                                i++;
                                dropFolderPath = args[i];
                                break;
                            case "-name":
                                i++;
                                foreignConnectorName = args[i];
                                break;
                            default:
                                throw new Exception("Unknown Parameter " + input);
                        }
                    }
                }

                // Version 14 and 15 installs share the E14 logic. Any other install, including one
                // with neither key, falls back to E12.
                if (IsExchange14() == true)
                {
                    Trace.WriteLine("Running on E14", fileName);
                    foreignConnectorBusinessLogic = new ForeignConnector.ForeignConnectorE14();
                }
                else
                {
                    Trace.WriteLine("Running on E12", fileName);
                    foreignConnectorBusinessLogic = new ForeignConnector.ForeignConnectorE12();
                }

                // The name is checked only after parsing and version selection. So an unknown
                // option or a registry failure is reported before a missing name.
                if (foreignConnectorName == "")
                {
                    Trace.WriteLine("Error: cannot invoke command without foreign connector name", fileName);
                    return -1;
                }

                int retVal;

                // Every branch maps any nonzero result from the business logic to -1. The
                // exception is update, where -2 becomes exit code 2.
                switch (commandLine.ToLowerInvariant())
                {
                    case "-c":
                        Trace.WriteLine("Calling Create Foreign Connector", fileName);
                        Trace.WriteLine("AddressSpaces :" + addressSpaces, fileName);
                        retVal = foreignConnectorBusinessLogic.create(foreignConnectorName, addressSpaces, dropFolderPath);
                        if (retVal != 0)
                        {
                            Trace.WriteLine("Error during creation of Foreign Connector", fileName);
                            retVal = -1;
                        }
                        else
                        {
                            Trace.WriteLine("Foreign Connector created successfully", fileName);
                        }
                        break;
                    case "-d":
                        Trace.WriteLine("Calling Delete Foreign Connector", fileName);
                        retVal = foreignConnectorBusinessLogic.delete(foreignConnectorName);
                        if (retVal != 0)
                        {
                            Trace.WriteLine("Error during deletion of Foreign Connector", fileName);
                            retVal = -1;
                        }
                        else
                        {
                            Trace.WriteLine("Foreign Connector deleted successfully", fileName);
                        }
                        break;
                    case "-u":
                        Trace.WriteLine("Calling Update Foreign Connector", fileName);
                        retVal = foreignConnectorBusinessLogic.update(foreignConnectorName, addressSpaces, dropFolderPath);
                        if (retVal != 0)
                        {
                            // -2 from update means the connector was not found. It is surfaced as
                            // 2 so callers can tell "missing" apart from a general failure.
                            if (retVal == -2)
                            {
                                Trace.WriteLine("Foreign Connector does not exist", fileName);
                                retVal = 2;
                            }
                            else
                            {
                                Trace.WriteLine("Error during update of Foreign Connector", fileName);
                                retVal = -1;
                            } 
                        }
                        else
                        {
                            Trace.WriteLine("Foreign Connector updated successfully", fileName);
                        }
                        break;
                    case "-e":
                        Trace.WriteLine("Calling Enable Foreign Connector", fileName);
                        // The enable value goes to bool.Parse, so only "true" or "false" are
                        // accepted, in any case. An omitted or other value throws and yields -1.
                        retVal = foreignConnectorBusinessLogic.enable(foreignConnectorName, bool.Parse(enable));
                        if (retVal != 0)
                        {
                            Trace.WriteLine("Error during update of Foreign Connector", fileName);
                            retVal = -1;
                        }
                        else
                        {
                            Trace.WriteLine("Foreign Connector enabled/disabled successfully", fileName);
                        }
                        break;
                    default:
                        throw new Exception("Unknown Command " + commandLine);
                }

                if (retVal != 0)
                {
                    return retVal;
                }
            }
			catch (Exception exc)
			{
				// Every exception ends as -1, including ones from parsing, the registry and the
				// business logic. The full exception text, with its stack trace, goes to the
				// trace.
				Trace.WriteLine("Error: " + exc, fileName);
				return -1;
			}
			return 0;
		}

        /// <summary>
        /// Checks if exchange 14 or later is installed on the server.
        /// </summary>
        static bool IsExchange14() {
            // Only the existence of the key is checked. Its values are never read, and the key is
            // not disposed.
            RegistryKey exchange14 = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Microsoft\ExchangeServer\v14" );
            if ( null == exchange14 ) {
                exchange14 = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Microsoft\ExchangeServer\v15" );
            }
            return ( null != exchange14 );
        }
    }
}
