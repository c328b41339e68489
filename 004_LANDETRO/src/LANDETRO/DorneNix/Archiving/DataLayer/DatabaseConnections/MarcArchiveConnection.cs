/*
 * Archives faxes and SMS messages by rendering each one into an email from a fixed set of EML
 * templates and uploading it in chunks to a remote archive service over WCF. The constructor
 * parses the connection string, checks the template folder and files, and then performs a
 * handshake whose result sets the chunk size, the message encoding flag and the token for every
 * later call. Each insert method builds a key/value dictionary from the item's mapped properties
 * by reflection, fills the template that matches the item's direction and status, and passes the
 * resulting stream to UploadEmail. UploadEmail sends the chunks and then a single reference that
 * tells the service how many parts make up the file.
 */
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using LANDETRO.DorneNix.Utilities;
using MArc.Utilities;
using MArc.Web.Services.Base;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    /// <summary>
    /// LANDETRO Archiver connector.
    /// </summary>
    class MarcArchiveConnection : IDataDestination, IDataStore
    {
        /// <summary>
        /// Result of the handshake, set once at the end of construction; UploadEmail reads its
        /// encoding flag and chunk threshold, and GetToken reads its TokenID, so both rely on the
        /// handshake having succeeded.
        /// </summary>
        private FaxArchiveAssistantInitData HandShakeData
        {
            get;
            set;
        }

        /// <summary>
        /// Relative service path appended to the base URL by ParseConnectionString when the
        /// connection string is plain HTTP; ServiceNameSsl is used instead for HTTPS.
        /// </summary>
        private string ServiceName
        {
            get;
            set;
        }

        private string ServiceNameSsl
        {
            get;
            set;
        }

        /// <summary>
        /// Full endpoint address, made of the base URL from the connection string followed by one
        /// slash and the chosen service path; it is also the reference that IsArchiverAddress
        /// compares certificate requests against.
        /// </summary>
        private string Url
        {
            get;
            set;
        }

        /// <summary>
        /// Credentials taken from the second and third fields of the connection string and sent
        /// with the handshake and with every token.
        /// </summary>
        private string UserName
        {
            get;
            set;
        }

        private string Password
        {
            get;
            set;
        }

        /// <summary>
        /// Folder holding the EML templates, always ending in a backslash once construction
        /// completes so that file names can be appended directly.
        /// </summary>
        private string TemplatePath
        {
            get;
            set;
        }

        /// <summary>
        /// True when the base URL starts with "https"; it selects the SSL service path, transport
        /// security in the binding and registration of the certificate callback.
        /// </summary>
        private bool UseSSL
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new instace of LANDETROArchiver Connector.
        /// </summary>
        /// <param name="connectionString"></param>
        public MarcArchiveConnection(string connectionString)
        {
            //Define some folders and secret locations
            TemplatePath = FMDirectory.TemplatesDirectory;
            //THIS HAS TO REMAIN STATIC
            ServiceName = "_services/FaxArchiveAssistant.svc";
            // The service names must be set before parsing, because ParseConnectionString appends
            // one of them to the URL.
            ServiceNameSsl = "_services/FaxArchiveAssistantHttps.svc";

            //Process the user connection string
            if (!ParseConnectionString(connectionString))
            {
                throw new Exception(string.Format("Invalid connection string [{0}]", connectionString));
            }

            if (UseSSL)
            {
                // The callback is added to the process-wide ServicePointManager, so it sees
                // certificate checks for every HTTPS request, which is why it filters by address
                // itself.
                ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallBack;
            }
            
            //Check eml template folder
            if (!Directory.Exists(TemplatePath))
            {
                throw new Exception(String.Format("Invalid template path {0}", TemplatePath));
            }
            // File names are concatenated onto this path at 123 and in MailMessage, so a missing
            // separator would join folder and file name.
            if (!TemplatePath.EndsWith("\\"))
            {
                TemplatePath += "\\";
            }

            //Check eml files
            String[] mFiles = {
                                  "arch_fax_recv_fails.eml",
                                  "arch_fax_recv_success.eml",
                                  "arch_fax_sent_fails.eml",
                                  "arch_fax_sent_success.eml",
                                  "arch_sms_recv_fails.eml",
                                  "arch_sms_recv_success.eml",
                                  "arch_sms_sent_fails.eml",
                                  "arch_sms_sent_success.eml" 
                              };
            // All eight templates are checked up front so that a missing one stops construction
            // instead of failing a later insert.
            foreach (string m in mFiles)
            {
                if (!File.Exists(TemplatePath + m))
                {
                    throw new Exception(string.Format("Critical EML Template not found {0}", m));
                }
            }

            //Initiate the handshake
            HandShake();
        }

        /// <summary>
        /// Identifies this store as the MArc kind to callers that switch on the storage type.
        /// </summary>
        public EnumDataStoreType GetUnderlyingStorageType
        {
            get
            {
                return EnumDataStoreType.MArc;
            }
        }

        /// <summary>
        /// Currently not supported.
        /// </summary>
        public bool SupportBulkInserts
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Insert new incoming or outgoing fax into the LANDETRO Archiver
        /// </summary>
        /// <param name="fax">The fax object to be archived</param>
        /// <returns>Returns true on successful operation.</returns>
        public bool InsertFax(BaseFax fax)
        {
            Exception mPlaceHolder = null;
            // The attachment error is discarded; this overload archives the fax without
            // attachments.
            return InsertFax(fax, null, out mPlaceHolder);
        }

        /// <summary>
        /// Insert new incoming or outgoing fax into the LANDETRO Archiver
        /// </summary>
        /// <param name="fax">The fax object to be archived</param>
        /// <param name="attachments">The attachments if any to be archived</param>
        /// <returns>True on success</returns>
        public bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentError)
        {
            // Nothing in this method assigns an attachment error, so callers always receive null
            // here; failures surface as exceptions instead.
            attachmentError = null;
            
            bool retVal = true;
            // Throws for a fax that is neither OutboundFax nor InboundFax, before any email is
            // built.
            StringDictionary d = BuildEmailDictionary(fax, false);
            
            //Generate email
            MailMessage m = new MailMessage(TemplatePath);
            // Template choice: an OutboundFax with status Success uses the sent-success template,
            // any other OutboundFax the sent-fails one; every other fax is treated as received and
            // split the same way by status.
            if (fax is OutboundFax)
            {
                string template = (fax.StatusCode == StatusCodeFax.Success) ? "arch_fax_sent_success.eml" : "arch_fax_sent_fails.eml";
                m.Prepare(template, d);
            }
            else
            {
                string template = (fax.StatusCode == StatusCodeFax.Success) ? "arch_fax_recv_success.eml" : "arch_fax_recv_fails.eml";
                m.Prepare(template, d);
            }

            //Add attachments if any
            if (attachments != null)
            {
                // Each attachment's name, bytes and size are added to the email so they travel
                // inside the single uploaded message.
                foreach (BaseFaxAttachment attachment in attachments)
                {
                    m.AddAttachment(attachment.Filename, attachment.Data, attachment.Size);
                }
            }

            MemoryStream eml = null;
            try
            {
                // GetEmail fills the stream by reference; the finally block disposes it even when
                // the upload throws.
                m.GetEmail(ref eml);
                UploadEmail(eml);
            }
            finally
            {
                if (eml != null)
                {
                    eml.Dispose();
                }
            }

            // The result is always true when the method returns; any failure in building or
            // uploading arrives as an exception.
            return retVal;
        }

        public bool InsertSMS(IList<BaseSMS> smss)
        {
            // Items are archived one at a time; an exception from one item propagates and leaves
            // the remaining items unarchived.
            foreach (BaseSMS sms in smss)
            {
                InsertSMS(sms);
            }
            return true;
        }

        public bool InsertSMS(BaseSMS sms)
        {
            bool retVal = true;
            MailMessage m = null;
            MemoryStream eml = null;
            // Throws for an SMS that is neither InboundSMS nor OutboundSMS.
            StringDictionary d = BuildEmailDictionary(sms, true);
            
            m = new MailMessage(TemplatePath);
            // Same selection as for faxes: OutboundSMS picks a sent template and anything else a
            // received one, with Success choosing the success variant.
            if (sms is OutboundSMS)
            {
                String template = sms.StatusCode == StatusCodeSMS.Success ? "arch_sms_sent_success.eml" : "arch_sms_sent_fails.eml";
                m.Prepare(template, d);
            }
            else
            {
                String template = sms.StatusCode == StatusCodeSMS.Success ? "arch_sms_recv_success.eml" : "arch_sms_recv_fails.eml";
                m.Prepare(template, d);
            }

            try
            {
                // The stream is filled by GetEmail and disposed in finally whether or not the
                // upload succeeds.
                m.GetEmail(ref eml);
                UploadEmail(eml);
            }
            finally
            {
                if (eml != null)
                {
                    eml.Dispose();
                }
            }       

            return retVal;
        }

        public bool InsertFax(IList<BaseFax> faxList)
        {
            throw new NotImplementedException();
        }

        public bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            throw new NotImplementedException();
        }

        public bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Perform handshake.
        /// </summary>
        private void HandShake()
        {
            try
            {
                // The binding matches UseSSL, so the handshake uses the same security settings as
                // the later uploads.
                BasicHttpBinding binding = CreateBasicHTTPBinding();
                using (ChannelFactory<IFaxArchiveAssistant> cFactory = new ChannelFactory<IFaxArchiveAssistant>(binding))
                {
                    EndpointAddress address = new EndpointAddress(Url);
                    IFaxArchiveAssistant channel = cFactory.CreateChannel(address);
                    if (channel == null)
                    {
                        throw new Exception("Create channel returned null.");
                    }
                    // The returned handshake data is stored for the lifetime of the connection;
                    // without it UploadEmail and GetToken cannot run.
                    HandShakeData = channel.PerformHandShaking(new Credentials()
                    {
                        Username = UserName,
                        Password = Password,
                        ForceForms = true
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so a failed handshake aborts construction.
                Logger.Instance.ErrorFormat("MarcArchiveConnection::HandShake: [{0}].", ex.Message.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Creates a basic HTTP binding
        /// </summary>
        /// <returns></returns>
        private BasicHttpBinding CreateBasicHTTPBinding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();

            if (UseSSL)
            {
                // With SSL the binding uses transport security, authenticates with Windows
                // credentials and goes through the system default proxy.
                binding.TransferMode = TransferMode.Buffered; //Needed for security
                binding.UseDefaultWebProxy = true;

                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            else
            {
                // Plain HTTP uses no security at all, so credentials travel only inside the
                // message contract.
                binding.Security.Mode = BasicHttpSecurityMode.None;
            }

            return binding;
        }

        /// <summary>
        /// Uploads the email to the archiver.
        /// </summary>
        /// <param name="email"></param>
        private void UploadEmail(MemoryStream email)
        {
            // Logs the size of the rendered email before it is wrapped and chunked.
            Logger.Instance.ErrorFormat("SIZE: {0}", email.Length);
            try
            {
                BasicHttpBinding binding = CreateBasicHTTPBinding();

                using (ChannelFactory<IFaxArchiveAssistant> cFactory = new ChannelFactory<IFaxArchiveAssistant>(binding))
                {
                    EndpointAddress address = new EndpointAddress(Url);
                    // The email is wrapped according to the handshake's EncodeMessages flag, and
                    // both the chunking and the chunk count below work on the wrapped stream, not
                    // on the raw email.
                    using (ENStream enEmail = new ENStream(email, HandShakeData.EncodeMessages))
                    {
                        IFaxArchiveAssistant channel = cFactory.CreateChannel(address);
                        int totalParts = 0;
                        string fileGUID = null;

                        // The sequence is lazy, so chunks are read from the stream only as the
                        // foreach below asks for them.
                        IEnumerable<byte[]> messageContent = ReadMessageChunks(enEmail, HandShakeData.BytesThresholdForChunking);
                        // Expected part count: a wrapped length of 2500 bytes with a threshold of
                        // 1000 gives ceil(2.5) = 3 parts.
                        int totalChunksToSend = Convert.ToInt32(Math.Ceiling((double)enEmail.Length / HandShakeData.BytesThresholdForChunking));

                        foreach (byte[] content in messageContent)
                        {
                            try
                            {
                                // The part index starts at zero and counts accepted chunks;
                                // fileGUID is passed by reference so a value set by the service on
                                // one call is carried into the next chunk and into the final
                                // reference.
                                ReturnResult result = channel.UploadEmailChunk(content, totalParts, ref fileGUID, GetToken());
                                // A missing result or any code other than OK stops sending further
                                // chunks.
                                if (result == null || result.ReturnCode != ReturnCode.OK)
                                {
                                    break;//Something went wrong.
                                }
                                ++totalParts;
                            }
                            catch (Exception)
                            {
                                // An exception from a chunk call also ends the loop instead of
                                // propagating; only the count of accepted chunks decides what
                                // happens next.
                                break;
                            }
                        }
                        // If not even the first chunk was accepted, no reference is sent and the
                        // upload fails.
                        if (totalParts == 0)
                        {
                            // Raised when no chunk was accepted, which includes an empty wrapped
                            // stream that yields no chunks at all.
                            throw new ArchiverUploadException("Could not upload any part of the file.");
                        }
                        else
                        {
                            //sucessfull upload
                            //Send a reference to the uploaded item
                            NotUploadedEmail[] nue =
                                channel.UploadEmails(new EmailData[] {
                                            new EmailDataByRefernce() 
                                            { 
                                                    // The reference carries the identifier gathered
                                                    // during chunking and the part count computed from
                                                    // the stream length, not the number of chunks
                                                    // actually accepted.
                                                    Guid = fileGUID, 
                                                    TotalParts = totalChunksToSend
                                            }
                                }, GetToken());
                            // Any returned entry means the service did not accept the referenced
                            // email; only the first entry is reported.
                            if (nue.Length > 0)
                            {
                                NotUploadedEmail notUploaded = nue[0];
                                throw new ArchiverUploadException(String.Format("Could not upload file having msgId {0}. " +
                                    "Return code: {1}. Return message: {2}", notUploaded.MsgId,
                                    notUploaded.ReturnCode, notUploaded.ReturnMsg));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs every failure from this method, including the upload exceptions raised
                // above, and rethrows it to the insert caller.
                Logger.Instance.ErrorFormat("MarcArchiveConnection::UploadEmail: failed to upload email [{0}]", ex.Message.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Gets a new wrapped authentication token.
        /// </summary>
        /// <returns></returns>
        private Tokenized GetToken()
        {
            // A fresh token is built for each service call from the stored credentials and the
            // handshake's TokenID.
            return new Tokenized()
            {
                Username = UserName,
                Password = Password,
                ForceForms = true,
                TokenID = HandShakeData.TokenID
            };
        }

        /// <summary>
        /// Reads all the bytes in a memory stream.
        /// </summary>
        /// <param name="msg">The email/stream.</param>
        /// <returns>The contents as a byte array.</returns>
        private byte[] ReadBytesToEnd(Stream msg)
        {
            // Rewinds first, so the whole stream is read regardless of where its position was
            // left.
            msg.Seek(0, SeekOrigin.Begin);
            // BinaryReader.ReadBytes takes an int count, so anything longer than Int32.MaxValue
            // bytes cannot be read in one call.
            if (msg.Length > Int32.MaxValue)//2G
            {
                throw new Exception("Message is greater than we can handle for now.");
            }
            BinaryReader br = new BinaryReader(msg);
            return br.ReadBytes((int)msg.Length);
        }

        /// <summary>
        /// Provide the mail contents by chunk.
        /// It might sound like extra work, but file/msg can grow in size and evetually (soon)
        /// we might no be able to hold the entire message in memory.
        /// </summary>
        /// <param name="msg">The message/stream</param>
        /// <param name="chunkSize">The chunk size that should be returned</param>
        /// <returns>Mail contents by chunk size</returns>
        private IEnumerable<byte[]> ReadMessageChunks(Stream msg, long chunkSize)
        {
            // The length is captured once; each chunk is at most chunkSize bytes and the last one
            // holds the remainder, for example 2500 bytes in chunks of 1000 gives 1000, 1000 and
            // 500.
            long totalSize = msg.Length;
            long totalRead = 0;
            msg.Seek(0, SeekOrigin.Begin);
            BinaryReader messageContentReader = new BinaryReader(msg);
            do
            {
                long targetRead = Math.Min(chunkSize, totalSize - totalRead);
                // The cast to int assumes the chunk threshold fits in an int.
                byte[] chunkData = messageContentReader.ReadBytes((int)targetRead);
                // An empty read ends the sequence early, which happens for an empty stream or when
                // the stream delivers fewer bytes than its length promised.
                if (chunkData.Length == 0)
                {
                    break;
                }
                totalRead += chunkData.Length;
                yield return chunkData;
            }
            while (totalRead < totalSize);
        }

        private bool CertificateValidationCallBack(
                            object sender,
                            X509Certificate certificate,
                            X509Chain chain,
                            SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // A certificate without policy errors is accepted for any request.
                return true;
            }

            // The ignore-errors setting only applies to connections made to the archiver itself.
            HttpWebRequest request = sender as HttpWebRequest;
            // Requests that are not HttpWebRequest, or whose scheme and host differ from the
            // archiver URL, are rejected whenever there are policy errors.
            if (request == null || !IsArchiverAddress(request.RequestUri))
            {
                return false;
            }

            bool ignoreErrors = false;
            try
            {
                // The configured ignore flag decides the result; if reading it throws, the
                // exception is logged and errors are not ignored.
                if (FMDirectory.isIgnoreSSLPolicyErrorsSet())
                {
                    ignoreErrors = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Fatal("LANDETROArchiverConnector::CertificateValidationCallBack::Exception: Failed to get SSL Policy configuration details.", ex);
            }


            if (!ignoreErrors)
            {
                Logger.Instance.ErrorFormat("LANDETROArchiverConnector::CertificateValidationCallBack: Invalid Certificate [{0}]", sslPolicyErrors.ToString());
            }

            // True only when the certificate has errors, the request targets the archiver and the
            // ignore flag is set.
            return ignoreErrors;
        }

        private bool IsArchiverAddress(Uri requestUri)
        {
            Uri archiverUri;
            // An archiver URL that is not a valid absolute URI makes every request count as
            // foreign.
            if (requestUri == null || !Uri.TryCreate(Url, UriKind.Absolute, out archiverUri))
            {
                return false;
            }
            return Uri.Compare(requestUri, archiverUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Breaks the connection string into pieces.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool ParseConnectionString(string str)
        {
            // The extra separator terminates the last field, so "url;user;pass" is completed at
            // its end without a trailing semicolon.
            str += ";";
            bool eos = false;
            // Characters are appended to the field named by the current state; each semicolon
            // before the password advances the state by one.
            int parseState = 0; // 0 = url, 1 = user, 2 = password
            foreach (char ch in str)
            {
                if (ch == ';')
                {
                    // The first semicolon seen while reading the password ends parsing, so a
                    // password cannot contain a semicolon and any text after it is ignored.
                    if (parseState == 2)
                    {
                        UseSSL = Url.StartsWith("https");
                        if (Url.EndsWith("/"))
                        {
                            // Trailing slashes are removed before the service path is appended
                            // behind one separator.
                            Url = Url.TrimEnd('/');
                        }
                        Url += "/" + (UseSSL ? ServiceNameSsl : ServiceName);
                        eos = true;
                        break;
                    }
                    else
                    {
                        ++parseState;
                    }
                }
                else
                {
                    switch (parseState)
                    {
                        case 0:
                            Url += ch;
                            break;
                        case 1:
                            UserName += ch;
                            break;
                        case 2:
                            Password += ch;
                            break;
                        default:
                            //Take it easy on the logging of bad Chars
                            break;
                    }
                }
            }
            // True only when the password state was terminated, meaning all three fields were
            // seen.
            return eos;
        }

        #region Helpers

        private string GetProperty<T>(object p, string propName)
        {
            // Reflection uses the concrete type named by the caller rather than the item's runtime
            // type, so the property must be declared or inherited on that type.
            Type type = typeof(T);//Fax, SMS, InboundFax etc
            PropertyInfo propinfo = type.GetProperty(propName);

            // A null value yields an empty string and an error log entry.
            object v = propinfo.GetValue(p, null);
            if (v != null)
            {
                // ProcessedDate is converted to an RFC 822 style string; if the cast to DateTime
                // fails, the trimmed ToString value is kept and the error logged.
                if (propName == "ProcessedDate")
                {
                    String val = v.ToString().Trim();
                    try
                    {
                        val = ToRFC822String((DateTime)v);                    
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.ErrorFormat("LANDETROArchiverConnector::GetProperty<ProcessedDate>::Exception: Failed to cast DateTime [{0}]", val);
                        Logger.Instance.Error("LANDETROArchiverConnector::GetProperty<ProcessedDate>::Exception", ex);
                    }
                    Logger.Instance.InfoFormat("LANDETROArchiverConnector::GetProperty<ProcessedDate> [{0}]", val);
                    return val;
                }
                else
                {
                    String val = v.ToString().Trim();
                    Logger.Instance.InfoFormat("{0} {1}", propName, val);
                    return val;
                }
            }
            Logger.Instance.ErrorFormat("LANDETROArchiverConnector::GetProperty<{0}>: 'GetValue' returned null.", propName);

            return String.Empty;
        }

        private string ToRFC822String(DateTime timestamp)
        {
            // Produces day name, day, month abbreviation, four-digit year and 24-hour time,
            // followed by the offset with its colon removed, for example "+02:00" becomes "+0200";
            // day and month names follow the current culture.
            return timestamp.ToString("ddd\',\' d MMM yyyy HH\':\'mm\':\'ss") + " " + timestamp.ToString("zzzz").Replace(":", "");
        }

        private StringDictionary BuildEmailDictionary(DataItem item, bool sms)
        {
            // Keys come from the DataStoreMap name on each property and must be unique;
            // StringDictionary.Add throws on a duplicate key, which is logged and rethrown here.
            StringDictionary d = new StringDictionary();
            try
            {
                PropertyInfo[] properties = item.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    foreach (object o in property.GetCustomAttributes(true))
                    {
                        if (o is DataStoreMap)
                        {
                            DataStoreMap dsm = o as DataStoreMap;
                            string key = dsm.Name;
                            string val = "N/A";
                            // The sms flag picks which pair of concrete types is allowed; an item
                            // of any other type throws as soon as its first mapped property is
                            // reached.
                            if (!sms)
                            {
                                if (item is OutboundFax)
                                {
                                    val = GetProperty<OutboundFax>(item, property.Name);
                                }
                                else if (item is InboundFax)
                                {
                                    val = GetProperty<InboundFax>(item, property.Name);
                                }
                                else
                                {
                                    throw new Exception("Invalid (FAX) Dataitem type.");
                                }                           
                            }
                            else
                            {
                                if (item is InboundSMS)
                                {
                                    val = GetProperty<InboundSMS>(item, property.Name);
                                }
                                else if (item is OutboundSMS)
                                {
                                    val = GetProperty<OutboundSMS>(item, property.Name);
                                }
                                else
                                {
                                    throw new Exception("Invalid (SMS) Dataitem type.");
                                }
                            }

                            //store
                            d.Add(key, val);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.Instance.Error("LANDETROArchiver::BuildEmailDictionary: Exception");
                throw;
            }

            return d;
        }
        #endregion

        /// <summary>
        /// Nothing is held open between calls, since every channel factory is created and disposed
        /// inside the method that uses it.
        /// </summary>
        public void Dispose()
        { }
    }
}
