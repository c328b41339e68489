// Stand-in for Exchange's Autodiscover service (Microsoft.Exchange.WebServices.Autodiscover, not served):
// instead of asking the mail domain's Autodiscover endpoint, it looks through the servers of the store
// (Store.cs) for the one that holds the mailbox.
using System;
using System.IO;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>
    /// Finds the EWS address of the server that holds a mailbox.
    /// </summary>
    public static class AutodiscoverService
    {
        /// <summary>
        /// The EWS address of the server holding the mailbox of the address. A server whose host is
        /// not the address' own domain counts as a redirection, which the callback must allow.
        /// </summary>
        internal static Uri GetEwsUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            int at = emailAddress == null ? -1 : emailAddress.IndexOf('@');
            if (at < 0)
            {
                throw new ServiceRequestException(string.Format("The Autodiscover service couldn't be located: '{0}' is no e-mail address.", emailAddress));
            }
            string domain = emailAddress.Substring(at + 1);

            if (Directory.Exists(Store.RootFolder))
            {
                foreach (string server in Directory.GetDirectories(Store.RootFolder))
                {
                    string host = Path.GetFileName(server);
                    if (Store.FindMailbox(server, emailAddress) == null)
                    {
                        continue;
                    }
                    if (!string.Equals(host, domain, StringComparison.OrdinalIgnoreCase)
                        && (validateRedirectionUrlCallback == null
                            || !validateRedirectionUrlCallback("https://" + host + "/autodiscover/autodiscover.xml")))
                    {
                        continue;
                    }
                    return new Uri("https://" + host + "/EWS/Exchange.asmx");
                }
            }
            throw new ServiceRequestException(string.Format("The Autodiscover service couldn't be located for '{0}'.", emailAddress));
        }
    }
}
