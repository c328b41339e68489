using System;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Diagnostics;

namespace PSExec
{
    /// <summary>
    /// Runs the command through Exchange 2007's local management snap-in.
    /// </summary>
    partial class PSInvokeE12 : PSInvoke
    {
        private const string snapInName = "Microsoft.Exchange.Management.PowerShell.Admin";

        /// <summary>
        /// Returns 0 when the script ran and left no error record, otherwise -1. Every failure is
        /// traced rather than thrown.
        /// </summary>
        public override int InvokeCommand(string cmd)
        {
            Runspace runSpace = null;
            Pipeline pipeLine = null;
            try
            {
                RunspaceConfiguration runspaceConfig = RunspaceConfiguration.Create();
                PSSnapInException e;
                runspaceConfig.AddPSSnapIn(snapInName, out e);
                // Without the snap-in the Exchange cmdlets are unknown, so nothing is run.
                if (e != null)
                {
                    Trace.WriteLine("Error : " + e.Message);
                    return -1;
                }

                Trace.WriteLine("Creating runspace...");
                runSpace = RunspaceFactory.CreateRunspace(runspaceConfig);
                Trace.WriteLine("Info : Invoking Command : " + cmd);
                runSpace.Open();

                Trace.WriteLine("Creating pipeline...");
                pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(cmd);
                pipeLine.Invoke();

                // A cmdlet can report a failure on the error stream without throwing; the first
                // record marks the command as failed.
                String error = "";
                // Only the first error record is read, and Read consumes it. A record whose text
                // is empty counts as success.
                if (pipeLine.Error.Count > 0 && (error = pipeLine.Error.Read().ToString()).Length > 0)
                {
                    Trace.WriteLine("Error : " + error);
                    return -1;
                }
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
                // The pipeline is disposed before the runspace it came from. Either one is null
                // when an earlier step failed.
                if (pipeLine != null)
                {
                    pipeLine.Dispose();
                    pipeLine = null;
                }
                if (runSpace != null)
                {
                    runSpace.Dispose();
                    runSpace = null;
                }
            }
            Trace.WriteLine("Info: Command Invoked Successfully");
            return 0;
        }
    }
}
