using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace ForeignConnector
{
    #region ForeignConnector Abstract Base Class
    /// <summary>
    /// The ForeignConnector abstract base class
    /// </summary>
    public abstract class ForeignConnector
    {
        /// <summary>
        /// Every trace line in both classes is written under this category name.
        /// </summary>
        protected const string filename = "ForeignConnector.log";

        /// <summary>
        /// Create a ForeignConnector Method
        /// </summary>
        /// <param name="name">Name of the ForeignConnector</param>
        /// <param name="addressSpaces">The Address spaces associated with the foreign connector</param>
        /// <param name="dropFolder">The drop folder.</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public abstract int create(string name, string addressSpaces, string dropFolder);

        /// <summary>
        /// Enable/Disable a ForeignConnector Method
        /// </summary>
        /// <param name="name">The Name of the ForeignConnector</param>
        /// <param name="enable">To disable or enable thr ForeignConnector</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public abstract int enable(string name, bool enable);

        /// <summary>
        /// Updates a ForeignConnector to allow/diallow SMTP communcation
        /// </summary>
        /// <param name="name">The Foreign Connector Name.</param>
        /// <param name="addressSpaces">The address space within the drop folder that the Exchange should place journal reports.' Eg : SMTP:; where SMTP refers to the email address that the a CEM thread reports to</param>
        /// <param name="dropFolder">The drop folder.</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public abstract int update(string name, string addressSpaces, string dropFolder);
        
        /// <summary>
        /// Deletes the specified ForeignConnector.
        /// </summary>
        /// <param name="name">The name of the ForeignConnector.</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public abstract int delete(string name);

    }
    #endregion
    
    #region ForeignConnectorE12 Class
    /// <summary>
    /// ForeignConnector Implementation for Exchange 12 SP2
    /// </summary>
    public class ForeignConnectorE12 : ForeignConnector
    {


        /// <summary>
        /// Create a Foreign Connector given a name and an address space
        /// </summary>
        /// <param name="name">Name of the ForeignConnector</param>
        /// <param name="addressSpaces">The Address spaces associated with the foreign connector</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int create(string name, string addressSpaces, string dropFolder)
        {
            try
            {
                Trace.WriteLine("Creating Foreign Connector: " + name, filename);
                RunspaceConfiguration runspace = RunspaceConfiguration.Create();
                PSSnapInException e;
                runspace.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out e);
                // The snap-in must load before a runspace is made. On failure the method returns
                // -1 and no commands run.
                if (e == null)
                {
                    
                    using (Runspace rs= RunspaceFactory.CreateRunspace(runspace))
                    {
                        rs.Open();
                        Pipeline createPipeline = rs.CreatePipeline();
                        // Two pipelines are used because a pipeline is invoked once. The connector
                        // must be created before its drop directory is set.
                        Pipeline dropPipeline = rs.CreatePipeline();
                        Command Ecreate = new Command("new-foreignConnector");
                        // Spaces are removed and the list is split on commas. For example,
                        // "smtp:a.com, smtp:b.com" becomes two address spaces. An empty string gives
                        // one empty entry.
                        Ecreate.Parameters.Add("AddressSpaces", addressSpaces.Replace(" ", "").Split(new char[] { ',' }));
                        Ecreate.Parameters.Add("Name", name);

                        Command edrop = new Command("set-foreignConnector");
                        edrop.Parameters.Add("Identity", name);
                        edrop.Parameters.Add("DropDirectory", dropFolder);
                    
                        createPipeline.Commands.Add(Ecreate);
                        dropPipeline.Commands.Add(edrop);
                        try
                        {
                            String error = "";
                            Trace.WriteLine("Invoking Command: " + Ecreate.CommandText, filename);
                            createPipeline.Invoke();
                        
                            // new-foreignConnector can report failures on the error stream without
                            // throwing. Only the first record is read, and it becomes an exception,
                            // which the outer catch turns into -1.
                            if(createPipeline.Error.Count > 0 && (error = createPipeline.Error.Read().ToString()).Length >0 )
                            {
                                throw new Exception(error);
                            }
                            Trace.WriteLine("Invoking Command: " + edrop.CommandText, filename);
                            // Runs only after creation reported no error, so the identity exists.
                            dropPipeline.Invoke();
                            if (dropPipeline.Error.Count > 0 && (error = dropPipeline.Error.Read().ToString()).Length > 0)
                            {
                                throw new Exception(error);
                            }

                        }
                        catch (CmdletInvocationException cmdlete)
                        {
                            Trace.WriteLine("Error: CmdletInvocationException: " + cmdlete.ToString(), filename);
                            return -1;
                        }                    
                    }
                }
                else
                {
                    Trace.WriteLine("Error : "+e.Message, filename);
                    return -1;

                }


            }
            catch (Exception ad)
            {
                Trace.WriteLine("Error : " + ad.Message, filename);
                return -1;
            }
            Trace.WriteLine(String.Format("Foreign Connector:{0} Created", name), filename);
            return 0;
        }

        /// <summary>
        /// Enables/Disables the ForeignConnector
        /// </summary>
        /// <param name="name">The Name of the ForeignConnector</param>
        /// <param name="enable">To disable or enable thr ForeignConnector</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int enable(string name, bool enable)
        {
            
            try
            {
                Trace.WriteLine(String.Format("Updating Foreign Connector{0} to Enable:{1} ",name, enable), filename);
                RunspaceConfiguration runspace = RunspaceConfiguration.Create();
                PSSnapInException e;
                runspace.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out e);
                if (e == null)
                {
                    using (Runspace rs = RunspaceFactory.CreateRunspace(runspace))
                    {
                        rs.Open();
                        Pipeline setEnabled = rs.CreatePipeline();
                        Command enableCmd = new Command("set-foreignConnector");
                        enableCmd.Parameters.Add("Enabled", enable);
                        enableCmd.Parameters.Add("Identity", name);
                        // Confirm false and force true stop the cmdlet from prompting in this
                        // non-interactive runspace.
                        enableCmd.Parameters.Add("Confirm", false);
                        enableCmd.Parameters.Add("force", true);
                        setEnabled.Commands.Add(enableCmd);
                        try
                        {
                            Trace.WriteLine("Invoking Command: " + enableCmd.CommandText, filename);
                            setEnabled.Invoke();
                            if (setEnabled.Error.Count > 0)
                            {
                                Trace.WriteLine("Error: " + setEnabled.Error.Read(), filename);
                                return -1;
                            }

                        }
                        catch (CmdletInvocationException cmdlete)
                        {
                            Trace.WriteLine("Error: CmdletInvocationException: " + cmdlete.ToString(), filename);
                            return -1;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Error: " + e.Message, filename);
                    return -1;

                }


            }
            catch (Exception ad)
            {
                Trace.WriteLine("Error: " + ad.Message, filename);
                return -1;
            }
            Trace.WriteLine("Finished updating Foreign Connector " + name, filename);
            return 0;

        }
        
        /// <summary>
        /// Updates a ForeignConnector to allow/diallow SMTP communcation
        /// </summary>
        /// <param name="name">The Foreign Connector Name.</param>
        /// <param name="addressSpaces">The address space within the drop folder that the Exchange should place journal reports.' Eg : SMTP:; where SMTP refers to the email address that the a CEM thread reports to</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int update(string name, string addressSpaces, string dropFolder)
        {
            Trace.WriteLine(String.Format("Updating Foreign Connector{0}", name), filename);
            try
            {
                RunspaceConfiguration runspace = RunspaceConfiguration.Create();
                PSSnapInException e;
                runspace.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out e);
                if (e == null)
                {
                    using (Runspace rs = RunspaceFactory.CreateRunspace(runspace))
                    {
                        rs.Open();
                        Pipeline setEnabled = rs.CreatePipeline();
                        Command updateCmd = new Command("set-foreignConnector");
                        updateCmd.Parameters.Add("Identity", name);
                        updateCmd.Parameters.Add("DropDirectory", dropFolder);
                        updateCmd.Parameters.Add("AddressSpaces", addressSpaces.Replace(" ", "").Split(new char[] { ',' }));
                        setEnabled.Commands.Add(updateCmd);
                        try
                        {
                            Trace.WriteLine(String.Format("Invoking Command: {0}", updateCmd.CommandText), filename);
                            setEnabled.Invoke();
                            // A not-found error becomes a tagged exception. Other error records also
                            // become an exception, so the method returns -1.
                            if (setEnabled.Error.Count > 0)
                            {
                                Trace.WriteLine("Count " + setEnabled.Error.Count, filename);
                                // Only the first error record is looked at.
                                PSObject item = setEnabled.Error.Read() as PSObject;

                                foreach (PSPropertyInfo prop in item.Properties)
                                {
                                    if (prop is PSProperty)
                                    {
                                        Trace.WriteLine(prop.GetType().ToString());
                                        // The record's exception property is matched by text on the
                                        // cmdlet's not-found exception type name.
                                        if (prop.TypeNameOfValue.Contains("Exception") && prop.Value.ToString().Contains("ManagementObjectNotFoundException"))
                                        {
                                            Trace.WriteLine("Error:" + prop.Value, filename);
                                            Exception missing = new Exception(prop.Value.ToString());
                                            // The tag in Data is how the outer catch tells a missing
                                            // connector (-2) apart from other errors (-1).
                                            missing.Data.Add("MissingFC", -2);
                                            throw missing;
                                        }
                                    }
                                }

                                throw new Exception(item.ToString());
                            }
                        }
                        catch (CmdletInvocationException cmdlete)
                        {
                            Trace.WriteLine("Error: CmdletInvocationException: " + cmdlete.ToString(), filename);
                            return -1;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Error: " + e.Message, filename);
                    return -1;

                }

            }
            catch (Exception ad)
            {
                
                // Other exceptions here return -1 without being traced.
                if (ad.Data.Contains("MissingFC"))
                {

                    Trace.WriteLine("Foreign Controller could not be found.", filename);

                    return -2;
                }
                else
                {
                    return -1;
                }

            }

            Trace.WriteLine(String.Format("Foreign Connector:{0} Updated", name), filename);
            return 0;
        }

        /// <summary>
        /// Deletes the specified ForeignConnector.
        /// </summary>
        /// <param name="name">The name of the ForeignConnector.</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int delete(string name)
        {
            Trace.WriteLine("Deleting Foreign Connector: " + name, filename);
            try
            {
                RunspaceConfiguration runspace = RunspaceConfiguration.Create();
                PSSnapInException e;
                runspace.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out e);
                if (e == null)
                {
                    using (Runspace rs = RunspaceFactory.CreateRunspace(runspace))
                    {
                        rs.Open();
                        Pipeline deletePipeline = rs.CreatePipeline();
                        Command delete = new Command("remove-foreignConnector");
                        delete.Parameters.Add("Identity", name);
                        // Confirm false stops the removal from prompting for confirmation.
                        delete.Parameters.Add("Confirm", false);
                        deletePipeline.Commands.Add(delete);
                        try
                        {
                            Trace.WriteLine("Invoking Command: " + delete.CommandText, filename);
                            deletePipeline.Invoke();
                            if (deletePipeline.Error.Count > 0)
                            {
                                Trace.WriteLine("Error: " + deletePipeline.Error.Read(), filename);
                                return -1;
                            }
                        }
                        catch (CmdletInvocationException cmdlete)
                        {
                            Trace.WriteLine("Error: CmdletInvocationException: " + cmdlete.ToString(), filename);
                            return -1;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Error: " + e.Message, filename);
                    return -1;

                }

            }
            catch (Exception ad)
            {
                Trace.WriteLine("Error: " + ad.Message, filename);
                return -1;
            }

            Trace.WriteLine(String.Format("Foreign Connector:{0} Deleted", name), filename);
            return 0;
        }
    }
    #endregion
    #region ForeignConnectorE14 Class
    /// <summary>
    /// ForeignConnector Implementation for Exchange 14 SP1
    /// </summary>
    public class ForeignConnectorE14 : ForeignConnector
    {

        /// <summary>
        /// Shell configuration URI passed to the WS-Management connection. It selects the mail
        /// server's remote shell rather than the default one.
        /// </summary>
        private const string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";


        /// <summary>
        /// Gets the remote powershell URL.
        /// </summary>
        /// <returns>The remote powershell URL of a CAS Exchange server in the computer's site.</returns>
        private static String GetRemotePowershellURL()
        {
            string exchangeServer = string.Empty;
            string fqdn;
            string name;

            using (ActiveDirectorySite site = ActiveDirectorySite.GetComputerSite())
            {
                // Uses the forest name of the first domain in the site as the LDAP host. Assumes
                // the site has at least one domain.
                fqdn = site.Domains[0].Forest.Name;
                using (DirectoryEntry deAD = site.GetDirectoryEntry())
                {
                    // The last segment of the site entry's path is its distinguished name. This is
                    // what the filter compares msExchServerSite against.
                    name = deAD.Path.Substring(deAD.Path.LastIndexOf('/') + 1);
                }
            }
            string ConfigNC;
            using (DirectoryEntry de = new DirectoryEntry("LDAP://rootDSE"))
            {
                ConfigNC = de.Properties["configurationNamingContext"].Value.ToString();
            }
            // The search is rooted at the configuration partition of the forest of the computer's
            // site. That is where the server objects are found.
            string LDAPPath = "LDAP://" + fqdn + "/" + ConfigNC;
            using (DirectoryEntry deConfig = new DirectoryEntry(LDAPPath))
            {

                //Find Exchange 2010 Server
                string filter = "(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)(msExchServerSite=" + name + "))";
                

                // Only the role and address attributes are loaded. Both are read from each result
                // below.
                using (DirectorySearcher searcher = new DirectorySearcher(deConfig, filter, new[] { "msexchcurrentserverroles", "networkaddress" }, SearchScope.Subtree))
                {
                    // Query all Exchange 2010 servers in the specified AD site that have the CAS role installed.
                    searcher.PageSize = 100;
                    using (SearchResultCollection mailServers = searcher.FindAll())
                    {
                        foreach (SearchResult mailServer in mailServers)
                        {
                            // Assumes every returned server has at least one value for this
                            // attribute. It is one of the two properties the searcher loads.
                            int roles = (int)mailServer.Properties["msexchcurrentserverroles"][0];
                            // Only servers with this role bit set are used. Servers without it are
                            // skipped, even if they are in the same site.
                            if ((roles & 4) != 0)
                            {
                                // get DNS resolvable network address (computer.domain)
                                foreach (var na in mailServer.Properties["networkaddress"])
                                {
                                    string netAddr = na.ToString();
                                    if (netAddr.StartsWith("ncacn_ip_tcp"))
                                    {
                                        // The prefix "ncacn_ip_tcp" is 12 characters, so starting
                                        // at 13 also drops the one separator after it. For
                                        // example, "ncacn_ip_tcp:host.domain" gives "host.domain".
                                        exchangeServer = netAddr.Substring(13);
                                        // Only the first matching address of a server is used. The
                                        // outer loop keeps going, so when several servers match,
                                        // the last one found wins.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // If no server matched, or no server had a TCP network address, no URL can be built.
            // Every E14 operation then fails here before any shell is opened.
            if (string.IsNullOrEmpty(exchangeServer))
            {

                throw new Exception("Failed to Locate CAS Exchange Server");
            }

            string powershellURL = "http://" + exchangeServer + "/Powershell";

            return powershellURL;
        }

        /// <summary>
        /// Create a Foreign Connector given a name and an address space
        /// </summary>
        /// <param name="name">Name of the ForeignConnector</param>
        /// <param name="addressSpaces">The Address spaces associated with the foreign connector</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int create(string name, string addressSpaces, string dropFolder)
        {
            string powershellURL = GetRemotePowershellURL();

            Trace.WriteLine("Creating foreign connector: " + powershellURL, filename);

            //Load the powershell info
            PSCredential credential = null;
            // A null credential together with Kerberos means the connection runs as the current
            // Windows identity.
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(powershellURL), shellUri, credential);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            Trace.WriteLine("Creating runspace...", filename);
            Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            {

                // **** New Foreign Connector ****

                PowerShell powerShellCreate = PowerShell.Create();

                // create command
                powerShellCreate.AddCommand("new-foreignconnector");

                // set command parameters
                // required params
                powerShellCreate.AddParameter("name", name);
                powerShellCreate.AddParameter("addressspaces", addressSpaces.Replace(" ", "").Split(new char[] { ',' }));

                // **** Set Foreign Connector Drop Folder ****

                PowerShell powerShellDropFolder = PowerShell.Create();

                // create command
                powerShellDropFolder.AddCommand("set-foreignconnector");

                // set command parameters
                // required params
                powerShellDropFolder.AddParameter("identity", name);
                powerShellDropFolder.AddParameter("dropdirectory", dropFolder);

                // perform powershell tasks
                try
                {
                    Trace.WriteLine("Opening runspace...", filename);
                    // Opening happens inside the try so the runspace is disposed even when the
                    // connection fails.
                    runspace.Open();

                    // add created runspace to existing powershell objects
                    powerShellCreate.Runspace = runspace;
                    powerShellDropFolder.Runspace = runspace;

                    Trace.WriteLine("Invoking new-foreignconnector...", filename);
                    // The connector must exist before set-foreignconnector can name it by
                    // identity, so this order matters. An exception or an error record here skips
                    // the drop folder step; an exception reaches the caller instead of a return code.
                    powerShellCreate.Invoke(); // CREATE Foreign Connector
                    if (powerShellCreate.Streams.Error.Count > 0)
                    {
                        Trace.WriteLine("Count " + powerShellCreate.Streams.Error.Count, filename);
                        return -1;
                    }

                    Trace.WriteLine("Invoking new-set-foreignconector...", filename);
                    // The drop directory is set in a second command, after the connector exists,
                    // not passed to new-foreignconnector.
                    powerShellDropFolder.Invoke(); // SET Foreign Connector
                    if (powerShellDropFolder.Streams.Error.Count > 0)
                    {
                        Trace.WriteLine("Count " + powerShellDropFolder.Streams.Error.Count, filename);
                        return -1;
                    }
                }
                finally
                {
                    // The shells and the runspace are disposed whether or not the invocations
                    // threw.
                    runspace.Dispose();
                    runspace = null;

                    powerShellCreate.Dispose();
                    powerShellCreate = null;

                    powerShellDropFolder.Dispose();
                    powerShellDropFolder = null;
                }
            }

            // Reaching here means no exception was thrown and no error was written to either
            // command's error stream.
            return 0;
        }

        /// <summary>
        /// Enables/Disables the ForeignConnector
        /// </summary>
        /// <param name="name">The Name of the ForeignConnector</param>
        /// <param name="enable">To disable or enable thr ForeignConnector</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int enable(string name, bool enable)
        {
            string powershellURL = GetRemotePowershellURL();

            Trace.WriteLine("Creating foreign connector: " + powershellURL, filename);

            //Load the powershell info
            PSCredential credential = null;
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(powershellURL), shellUri, credential);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            Trace.WriteLine("Creating runspace...", filename);
            Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            {
                // **** Enable/Disable ****
                PowerShell powerShellEnable = PowerShell.Create();
               
                // create command
                powerShellEnable.AddCommand("set-foreignconnector");

                // set command parameters
                // required params
                powerShellEnable.AddParameter("identity", name);

                // action dependent params

                powerShellEnable.AddParameter("Enabled", enable);
               
                // Confirm false and force true keep the cmdlet from prompting, since this runs
                // without a user to answer.
                powerShellEnable.AddParameter("Confirm", false);
                powerShellEnable.AddParameter("force", true);
                // perform powershell tasks
                try
                {
                    Trace.WriteLine("Opening runspace...", filename);
                    runspace.Open();

                    powerShellEnable.Runspace = runspace;

                    Trace.WriteLine("Invoking set-foreignconnector...", filename);
                    powerShellEnable.Invoke();
                    if (powerShellEnable.Streams.Error.Count > 0)
                    {
                        Trace.WriteLine("Count " + powerShellEnable.Streams.Error.Count, filename);
                        return -1;
                    }
                }
                finally
                {
                    runspace.Dispose();
                    runspace = null;
                    powerShellEnable.Dispose();
                    powerShellEnable = null;
                }
            }

            return 0;
        }

        /// <summary>
        /// Updates a ForeignConnector to allow/diallow SMTP communcation
        /// </summary>
        /// <param name="name">The Foreign Connector Name.</param>
        /// <param name="addressSpaces">The address space within the drop folder that the Exchange should place journal reports.' Eg : SMTP:; where SMTP refers to the email address that the a CEM thread reports to</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int update(string name, string addressSpaces, string dropFolder)
        {
            // Stays 0 unless the error stream holds records after the invoke. Becomes -1 for any
            // error record, and -2 if one of them is a not-found error.
            int retValue = 0;
            string powershellURL = GetRemotePowershellURL();

            Trace.WriteLine("Creating foreign connector: " + powershellURL, filename);

            //Load the powershell info
            PSCredential credential = null;
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(powershellURL), shellUri, credential);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            Trace.WriteLine("Creating runspace...", filename);
            Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            {

                // **** Set Foreign Connector ****

                PowerShell powerShellDropFolder = PowerShell.Create();

                // create command
                powerShellDropFolder.AddCommand("set-foreignconnector");

                // set command parameters
                // required params
                powerShellDropFolder.AddParameter("identity", name);
                powerShellDropFolder.AddParameter("DropDirectory", dropFolder);
                powerShellDropFolder.AddParameter("AddressSpaces", addressSpaces.Replace(" ", "").Split(new char[] { ',' }));

                // perform powershell tasks
                try
                {
                    Trace.WriteLine("Opening runspace...", filename);
                    runspace.Open();

                    // add created runspace to existing powershell objects
                    powerShellDropFolder.Runspace = runspace;

                    Trace.WriteLine("Invoking set-foreignconnector...", filename);
                    powerShellDropFolder.Invoke(); // SET Foreign Connector

                    if (powerShellDropFolder.Streams.Error.Count > 0)
                    {
                        Trace.WriteLine("Count " + powerShellDropFolder.Streams.Error.Count, filename);
                        retValue = -1;
                        foreach (ErrorRecord item in powerShellDropFolder.Streams.Error)
                        {
                            // -2 tells the caller the connector does not exist. That lets it tell
                            // this case apart from other failures and, for example, create the
                            // connector instead.
                            if (item.CategoryInfo.ToString().Contains("ManagementObjectNotFoundException"))
                            {
                                Trace.WriteLine("FullyQualifiedErrorId: " + item.FullyQualifiedErrorId, filename);
                                Trace.WriteLine("Message: " + item.Exception.Message, filename);
                                Trace.WriteLine("CategoryInfo: " + item.CategoryInfo, filename);
                                retValue = -2;
                            }
                        }

                    }

                }
                finally
                {
                    runspace.Dispose();
                    runspace = null;

                    powerShellDropFolder.Dispose();
                    powerShellDropFolder = null;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Deletes the specified ForeignConnector.
        /// </summary>
        /// <param name="name">The name of the ForeignConnector.</param>
        /// <returns>0 on success else a negative number on an error occurred.</returns>
        public override int delete(string name)
        {
            string powershellURL = GetRemotePowershellURL();

            Trace.WriteLine("Creating foreign connector: " + powershellURL, filename);

            //Load the powershell info
            PSCredential credential = null;
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(powershellURL), shellUri, credential);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            Trace.WriteLine("Creating runspace...", filename);
            Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            {

                PowerShell powerShellDelete = PowerShell.Create();

                // create command
                powerShellDelete.AddCommand("remove-foreignconnector");

                // set command parameters
                // required params
                powerShellDelete.AddParameter("identity", name);

                // Without Confirm false, removal would prompt for confirmation.
                powerShellDelete.AddParameter("Confirm", false);

                // perform powershell tasks
                try
                {

                    Trace.WriteLine("Opening runspace...", filename);
                    runspace.Open();

                    powerShellDelete.Runspace = runspace;

                    Trace.WriteLine("Invoking remove-foreignconnector...", filename);
                    powerShellDelete.Invoke();
                    if (powerShellDelete.Streams.Error.Count > 0)
                    {
                        Trace.WriteLine("Count " + powerShellDelete.Streams.Error.Count, filename);
                        return -1;
                    }
                }
                finally
                {
                    runspace.Dispose();
                    runspace = null;
                    powerShellDelete.Dispose();
                    powerShellDelete = null;
                }
            }
            return 0;
        }
    }
    #endregion

}
