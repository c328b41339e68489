using System;
using System.Net;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LANDETRO.DorneNix.WebServiceWrapper
{
    public enum ConnectionType { http, https, netPipe };
    /// <summary>
    /// The constructor opens a channel. Dispose must always run, because it detaches a process-wide
    /// callback and closes the factory.
    /// </summary>
    class WebServiceFactory<T> : IDisposable
    {
        ChannelFactory<T> channelFactory = null;

        private string Url { get; set; }

        private ConnectionType connectionType { get; set; }

        public T ObjectChannel { get; set; }

        private bool ParseUrl(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            Url = str;

            if (str.StartsWith("net.pipe:"))
            {
                connectionType = ConnectionType.netPipe;
                return true;
            }

            if (str.StartsWith("https://"))
            {
                connectionType = ConnectionType.https;
                return true;
            }

            connectionType = ConnectionType.http;
            return true;
        }
        
        public WebServiceFactory(string url)
        {
            if (!ParseUrl(url))
            {
                // Only a null or empty url gets here.
                throw new Exception(String.Format("Invalid url [{0}]", url));
            }

            if (connectionType == ConnectionType.https)
            {
                var binding = new BasicHttpBinding();

                // The transport uses TLS, and credentials go in the message. The transport side
                // uses Windows credentials.
                binding.Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                // ServicePointManager is process-wide, so this handler affects every https call in
                // the process until Dispose removes it.
                ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallBack;
                channelFactory = new ChannelFactory<T>(binding);
            }
            else if (connectionType == ConnectionType.http)
            {
                var binding = new BasicHttpBinding();
                binding.Security.Mode = BasicHttpSecurityMode.None;
                channelFactory = new ChannelFactory<T>(binding);       
            }
            else 
            {
                var binding = new NetNamedPipeBinding();
                // Streamed transfer over named pipes lets large fax files move without full
                // buffering.
                binding.TransferMode = TransferMode.Streamed;
                channelFactory = new ChannelFactory<T>(binding);   
            }
            
            var endpointAddress = new EndpointAddress(Url);
           
            ObjectChannel = channelFactory.CreateChannel(endpointAddress);
            
            if (ObjectChannel == null)
            {
                throw new Exception("Create Channel returned null.");
            }
        }
        /// <summary>
        /// Accepts a certificate with no errors. It also accepts one whose only chain problem is an
        /// untrusted root on a certificate with matching subject and issuer.
        /// </summary>
        private bool CertificateValidationCallBack(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates, so return true.
                return true;
            }
            else
            {
                // Errors other than chain errors, such as a name mismatch or a missing
                // certificate, are rejected.
                return false;
            }
        }
        public void Dispose()
        {
            // The handler is removed before Close. If the factory is faulted, Close throws, and
            // that exception reaches the caller's catch.
            ServicePointManager.ServerCertificateValidationCallback -= CertificateValidationCallBack;
            channelFactory.Close();
        }
    }
    
}
