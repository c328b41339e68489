/*
 * Turns fax and SMS send requests into one XML job file per recipient and places each file in a
 * relative pickup folder for another process to read. Init must succeed before either send method
 * will run, because it stores the database engine and sets the init flag. For each recipient, a
 * send method picks a uid and writes the XML under the system temp folder. Message bodies and
 * attachments are written to their own temp files, and their paths go into the XML. The XML is
 * then moved into the pickup folder and a job id is recorded. Fax uids come from the database
 * engine, while SMS uids come from a static counter shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using System.Xml;
using System.IO;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;

namespace LANDETRO.FM.ML.WSAPI.SendFaxSubmitter
{
    public class SendFax : ISendFax
    {
        /// <summary>
        /// The path is relative, so it resolves against the process's current directory. The
        /// backslashes are replaced with the platform separator, giving wsapi/out/ on Unix-like
        /// systems.
        /// </summary>
        protected static readonly string XMLPICKUPFOLDER = "wsapi\\out\\".Replace('\\', Path.DirectorySeparatorChar);
        protected const string XMLAPISUBMITEXTENSION = "wsxml";
        protected IDBSendingFaxes m_dbengine;
        protected static ILogger _log = LogManager.GetLogger("WSAPI_SENDING");
        /// <summary>
        /// Only a successful Init sets this. Both send methods return InitError while it is false.
        /// </summary>
        protected bool m_init = false;

        /// <summary>
        /// A null engine is logged and returns false, and it leaves any engine and init flag from
        /// an earlier successful call unchanged.
        /// </summary>
        public bool Init(IDBSendingFaxes DBEngine)
        {
            if (DBEngine == null)
            {
                _log.Error("SendFax:: DBEngine param is null");
                return false;
            }
            else
            {
                m_dbengine = DBEngine;
                m_init = true;
                return true;
            }
        }

        /// <summary>
        /// Send a fax 
        /// </summary>
        /// <param name="source">The caller that called on us</param>
        /// <param name="username">The web-service user that owns the jobs</param>
        /// <param name="senderdetails">The sender details</param>
        /// <param name="recipients">a list of recipients to send to</param>
        /// <param name="messagedetails">the faxed message</param>
        /// <param name="faxjobids">return value: The list of fax job ids (one for each recipient)</param>
        public FMResult SendFaxJob(CallerSource source, string username, UserDetails senderdetails, List<UserDetails> recipients, MessageDetails messagedetails, out FaxJobID[] faxjobids)
        {
            // The out array stays null on every early return, including the DBError return inside
            // the loop. Otherwise it ends up with one id for each recipient whose file reached the
            // pickup folder.
            faxjobids = null;
            FMResult fmres = FMResult.Success;
            if (!m_init)
            {
                _log.Error("SendFax is not initialized");
                return FMResult.InitError;
            }
            // This is checked before any uid is requested, so a request without a sender email
            // uses up no database ids.
            if (String.IsNullOrEmpty(senderdetails.Email))
            {
                _log.Error("Sender email not set");
                return FMResult.NoSenderEmail;
            }

            List<FaxJobID> list_of_jobids = new List<FaxJobID>();

            // An empty recipient list skips the loop and returns Success with an empty job-id
            // array.
            foreach (UserDetails recipient in recipients)
            {
                //get uid. we generate one new send id per recipient
                Int64 uid = 0;
                // Each recipient takes one id from the engine even if its file fails later. A
                // failed call returns DBError at once, and the ids already gathered are not handed
                // back.
                if (!m_dbengine.GetSendFaxID(username, out uid))
                {
                    _log.Error("SendFaxJob:: could not get send fax id");
                    return FMResult.DBError;
                }
                //create uniq. filename
                string xmlfilename = uid + ".wsxml";

                // The same uid-based name is used in both folders. For example, uid 42 gives
                // 42.wsxml in the temp folder and wsapi/out/42.wsxml in the pickup folder.
                string pickupfile = Path.Combine(XMLPICKUPFOLDER, xmlfilename);
                string temporaryfilepath = Path.Combine(Path.GetTempPath(),xmlfilename);
                //generate file
                using (XmlTextWriter w =
                    new XmlTextWriter(temporaryfilepath, Encoding.UTF8))
                {
                    try
                    {
                        w.Formatting = Formatting.Indented;
                        w.WriteStartDocument();
                        w.WriteStartElement("dornenixdata");

                        //write sender section
                        w.WriteStartElement("sender");
                        if (!String.IsNullOrEmpty(senderdetails.Email))
                            w.WriteElementString("emailaddress", senderdetails.Email);
                        else
                        {
                            _log.Error("No sender email address!");
                            fmres = FMResult.NoSenderEmail;
                            // This break, like every other break in the loop, leaves the whole
                            // recipient loop and not just this file. The writer is disposed, later
                            // recipients are not processed, and the method returns this status
                            // with the ids gathered so far.
                            break;
                        }
                        if (!String.IsNullOrEmpty(senderdetails.FirstName))
                            w.WriteElementString("firstname", senderdetails.FirstName);
                        if (!String.IsNullOrEmpty(senderdetails.LastName))
                            w.WriteElementString("lastname", senderdetails.LastName);
                        if (!String.IsNullOrEmpty(senderdetails.Company))
                            w.WriteElementString("company", senderdetails.Company);
                        if (!String.IsNullOrEmpty(senderdetails.Department))
                            w.WriteElementString("department", senderdetails.Department);
                        if (!String.IsNullOrEmpty(senderdetails.PhoneNumber))
                            w.WriteElementString("voicenumber", senderdetails.PhoneNumber);
                        w.WriteEndElement();//end sender tag

                        w.WriteStartElement("fields");
                        if (!String.IsNullOrEmpty(messagedetails.Subject))
                            w.WriteElementString("subject", messagedetails.Subject);
                        //if schedule is not present, send asap
                        if (messagedetails.Schedule > DateTime.Now.AddHours(-24))
                        {
                            // The schedule is written only when it is later than 24 hours before
                            // local now. A default DateTime, or one two days old, is left out so
                            // the job goes at once, while a time one hour ago is still written.
                            // The format is year-month-day, a hyphen, then 24-hour time with
                            // seconds.
                            w.WriteElementString("schedule", messagedetails.Schedule.ToString("yyyy-MM-dd-HH:mm:ss"));
                        }
                        if (messagedetails.Priority != FaxPriority.None)
                        {
                            string priority = "";
                            // None was excluded above, and any priority value not listed here
                            // falls back to "normal".
                            switch (messagedetails.Priority)
                            {
                                case FaxPriority.Low:
                                    priority = "low";
                                    break;
                                case FaxPriority.Normal:
                                    priority = "normal";
                                    break;
                                case FaxPriority.High:
                                    priority = "high";
                                    break;
                                case FaxPriority.VeryHigh:
                                    priority = "veryhigh";
                                    break;
                                default:
                                    priority = "normal";
                                    break;
                            }
                            w.WriteElementString("priority", priority);
                        }
                        if (!String.IsNullOrEmpty(messagedetails.BillingCode))
                            w.WriteElementString("billingcode", messagedetails.BillingCode);
                        if (messagedetails.Resolution != FaxResolution.NotSet)
                        {
                            string resolution = "";
                            // NotSet was excluded above. Normal maps to "normal" and every other
                            // value maps to "high".
                            switch (messagedetails.Resolution)
                            {
                                case FaxResolution.Normal: resolution = "normal"; break;
                                default: resolution = "high"; break;
                            }
                            w.WriteElementString("resolution", resolution);
                        }
                        if (!String.IsNullOrEmpty(messagedetails.Coverpage))
                            w.WriteElementString("coverpage", messagedetails.Coverpage);
                        if (!String.IsNullOrEmpty(messagedetails.FrontCoverNote))
                            w.WriteElementString("frontcovernote", messagedetails.FrontCoverNote);
                        if (messagedetails.UseFaxLine != FaxLineType.None)
                        {
                            // The line value becomes the element text. The demandline attribute
                            // appears only for DemandLine and is otherwise absent, whereas the SMS
                            // gsmline element always carries it.
                            w.WriteStartElement("faxline");
                            if (messagedetails.UseFaxLine == FaxLineType.DemandLine)
                                w.WriteAttributeString("demandline", "true");
                            w.WriteString(messagedetails.FaxLine.ToString());
                            w.WriteEndElement();
                        }
                        if (!String.IsNullOrEmpty(messagedetails.Header))
                            w.WriteElementString("faxheader", messagedetails.Header);

                        // The same uid names the file and is returned in the FaxJobID, which lets
                        // a caller match job files to results.
                        w.WriteElementString("uid", uid.ToString());
                        w.WriteElementString("source", source.ToString());
                        if (!String.IsNullOrEmpty(messagedetails.TextAPI))
                            w.WriteElementString("textapi", messagedetails.TextAPI);

                        //write a temporary filepath per file
                        bool messageset = false;
                        // Setting this to true here means any non-null body file counts as
                        // content, even if writing it fails below.
                        if (messagedetails.MessageBodyFile != null)
                        {
                            try
                            {
                                messageset = true;
                                // The body bytes go to a separate temp file, and the XML carries
                                // only that file's path. Whatever reads the pickup file therefore
                                // depends on the temp file still being there.
                                string tempfilepath = getTempFilenameForFileData(messagedetails.MessageBodyFile);
                                using (var fr = new BinaryWriter(new FileStream(tempfilepath, FileMode.Create)))
                                {
                                    fr.Write(messagedetails.MessageBodyFile.Data);
                                }
                                w.WriteStartElement("bodyfile");
                                // The extension checks ignore case, so "letter.HTML" gets
                                // text/html. Any extension other than .htm, .html, .rtf or .txt
                                // gets no type attribute at all.
                                if (String.Equals(Path.GetExtension(messagedetails.MessageBodyFile.Filename), ".htm", StringComparison.OrdinalIgnoreCase) ||
                                    String.Equals(Path.GetExtension(messagedetails.MessageBodyFile.Filename), ".html", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "text/html");
                                }
                                else if (String.Equals(Path.GetExtension(messagedetails.MessageBodyFile.Filename), ".rtf", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "text/rtf");
                                }
                                else if (String.Equals(Path.GetExtension(messagedetails.MessageBodyFile.Filename), ".txt", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "text/plain");
                                }
                                w.WriteString(tempfilepath);
                                w.WriteEndElement();
                            }
                            catch (IOException e)
                            {
                                // Only IOException is handled here. Other exceptions, such as
                                // access denied, reach the outer handler, which sets Failure
                                // without leaving the loop.
                                _log.ErrorFormat("writing temporary file for message body failed, exception:{0}", e.Message);
                                fmres = FMResult.FileDataError;
                                break;
                            }
                        }
                        if (messagedetails.Attachments != null)
                        {
                            // Each attachment gets its own temp file and its own attachment
                            // element. Their order follows the list.
                            foreach (FileData f in messagedetails.Attachments)
                            {
                                try
                                {
                                    // This flag is set only inside the loop, so an attachment list
                                    // that is present but empty still counts as no content.
                                    messageset = true;
                                    string tempfilepath = getTempFilenameForFileData(f);
                                    using (var fr = new BinaryWriter(new FileStream(tempfilepath, FileMode.Create)))
                                    {
                                        fr.Write(f.Data);
                                    }
                                    w.WriteElementString("attachment", tempfilepath);
                                }
                                catch (IOException e)
                                {
                                    _log.ErrorFormat("writing temporary file for attachement failed, exception:{0}", e.Message);
                                    fmres = FMResult.FileDataError;
                                    break;
                                }
                            }
                        }
                        // A fax needs a body file or at least one attachment. Otherwise this
                        // recipient, and every recipient after it, is skipped with Failure.
                        if (!messageset)
                        {
                            _log.Error("No message body or attachment specified!");
                            fmres = FMResult.Failure;
                            break;
                        }
                        w.WriteEndElement();//end fields tag

                        //write recipients and message
                        w.WriteStartElement("recipients");
                        w.WriteStartElement("fax");
                        w.WriteStartElement("recipient");
                        if (!String.IsNullOrEmpty(recipient.FirstName))
                            w.WriteElementString("firstname", recipient.FirstName);
                        if (!String.IsNullOrEmpty(recipient.LastName))
                            w.WriteElementString("lastname", recipient.LastName);
                        if (!String.IsNullOrEmpty(recipient.Company))
                            w.WriteElementString("company", recipient.Company);
                        if (!String.IsNullOrEmpty(recipient.Department))
                            w.WriteElementString("department", recipient.Department);
                        // A fax number is required for every recipient. The check happens after
                        // the fields section is written, so one recipient without a number stops
                        // the loop even when earlier recipients went through.
                        if (!String.IsNullOrEmpty(recipient.FaxNumber))
                            w.WriteElementString("faxnumber", recipient.FaxNumber);
                        else
                        {
                            _log.Error("No fax number specified. Fax number is required");
                            fmres = FMResult.NoFaxNumber;
                            break;
                        }
                        if (!String.IsNullOrEmpty(recipient.PhoneNumber))
                            w.WriteElementString("voicenumber", recipient.PhoneNumber);
                        if (!String.IsNullOrEmpty(recipient.Email))
                            w.WriteElementString("emailaddress", recipient.Email);
                        w.WriteEndElement(); //end recipient tag
                        w.WriteEndElement(); //end fax tag
                        w.WriteEndElement(); //end recipients tag
                        w.WriteEndElement(); //end dornenixdata tag

                        w.WriteEndDocument();
                    }
                    catch (Exception e)
                    {
                        // This handles any other exception raised while writing the XML. Unlike
                        // the break paths, the loop goes on to the next recipient.
                        _log.ErrorFormat("SendFax exception: {0}", e.Message);
                        fmres = FMResult.Failure;
                    }
                }

                // Only a file built without error is moved and given a job id. Otherwise its temp
                // XML is deleted below.
                if (fmres == FMResult.Success)
                {
                    try
                    {
                        // File.Move throws if a file with the pickup name already exists. The
                        // handler below turns that into Failure and adds no job id.
                        File.Move(temporaryfilepath, pickupfile);
                        FaxJobID fjid = new FaxJobID();
                        // The recipient's fax number is paired with the uid so the caller can tell
                        // which job belongs to which number.
                        fjid.Recipient = recipient.FaxNumber;
                        fjid.FaxUID = uid;
                        list_of_jobids.Add(fjid);
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormat("Failed moving generated XML API file '{0}' exception: {1}", pickupfile, e.Message);
                        fmres = FMResult.Failure;
                    }
                }
                else
                {
                    // The temp XML for a failed recipient is removed here. Any body or attachment
                    // temp files it wrote are left in place.
                    File.Delete(temporaryfilepath);
                }
            }
            // The result can be Success with fewer ids than recipients only if no step failed. A
            // partial array always comes with the last non-Success status.
            faxjobids = list_of_jobids.ToArray();

            return fmres;
        }

        /// <summary>
        /// Builds a unique temp path that keeps the original file's extension. For example,
        /// "report.pdf" becomes the temp folder, then a random name, then ".pdf". A filename with
        /// no extension adds nothing.
        /// </summary>
        protected string getTempFilenameForFileData(FileData filedata)
        {
            // GetTempPath ends with a directory separator, so plain string concatenation forms a
            // valid path.
            string retbuf = Path.GetTempPath();
            retbuf += Path.GetRandomFileName();
            retbuf += Path.GetExtension(filedata.Filename);
            return retbuf;
        }

        /// <summary>
        /// The counter belongs to the process and starts from the clock's ticks, above the
        /// database's fax job ids and the IDs of every earlier run.
        /// </summary>
        static Int64 tempuid = DateTime.UtcNow.Ticks;
        /// <summary>
        /// Follows the same per-recipient flow as SendFaxJob, with a few differences. It takes no
        /// user name and uses no database ids. The body is plain text rather than files. Recipients
        /// need an SMS number instead of a fax number.
        /// </summary>
        public FMResult SendSMSJob(CallerSource source, UserDetails senderdetails, List<UserDetails> recipients, SMSMessageDetails messagedetails, out JobID[] jobids)
        {
            jobids = null;
            // This method uses the same early-return rules as the fax path: jobids stays null when
            // the object is not initialised or the sender email is missing.
            FMResult fmres = FMResult.Success;
            if (!m_init)
            {
                _log.Error("SendFax is not initialized");
                return FMResult.InitError;
            }
            if (String.IsNullOrEmpty(senderdetails.Email))
            {
                _log.Error("Sender email not set");
                return FMResult.NoSenderEmail;
            }

            List<JobID> list_of_jobids = new List<JobID>();

            // Each recipient takes the current value of the static counter and advances it by one.
            // For example, a counter at N gives two recipients N and N+1, and the next call starts
            // at N+2.
            foreach (UserDetails recipient in recipients)
            {
                //we generate new uids uniq.
                Int64 uid = tempuid++;
                
                //create uniq. filename
                string xmlfilename = uid + ".wsxml";

                // Names are built from the counter value the same way as fax files. The
                // temp-then-move step is the same as well.
                string pickupfile = Path.Combine(XMLPICKUPFOLDER, xmlfilename);
                string temporaryfilepath = Path.Combine(Path.GetTempPath(), xmlfilename);
                //generate file
                using (XmlTextWriter w =
                    new XmlTextWriter(temporaryfilepath, Encoding.UTF8))
                {
                    try
                    {
                        w.Formatting = Formatting.Indented;
                        w.WriteStartDocument();
                        w.WriteStartElement("dornenixdata");

                        //write sender section
                        w.WriteStartElement("sender");
                        if (!String.IsNullOrEmpty(senderdetails.Email))
                            w.WriteElementString("emailaddress", senderdetails.Email);
                        else
                        {
                            _log.Error("No sender email address!");
                            fmres = FMResult.NoSenderEmail;
                            break;
                        }
                        if (!String.IsNullOrEmpty(senderdetails.FirstName))
                            w.WriteElementString("firstname", senderdetails.FirstName);
                        if (!String.IsNullOrEmpty(senderdetails.LastName))
                            w.WriteElementString("lastname", senderdetails.LastName);
                        if (!String.IsNullOrEmpty(senderdetails.Company))
                            w.WriteElementString("company", senderdetails.Company);
                        if (!String.IsNullOrEmpty(senderdetails.Department))
                            w.WriteElementString("department", senderdetails.Department);
                        if (!String.IsNullOrEmpty(senderdetails.PhoneNumber))
                            w.WriteElementString("voicenumber", senderdetails.PhoneNumber);
                        w.WriteEndElement();//end sender tag

                        w.WriteStartElement("fields");
                        // In SMS files, uid and source are the first entries under fields, ahead
                        // of the optional gsmline.
                        w.WriteElementString("uid", uid.ToString());
                        w.WriteElementString("source", source.ToString());

                        if (!String.IsNullOrEmpty(messagedetails.Line))
                        {
                            // Here the demandline attribute is always written, as "true" or
                            // "false". The element text is the line name as given.
                            w.WriteStartElement("gsmline");
                            if (messagedetails.DemandLine)
                                w.WriteAttributeString("demandline", "true");
                            else
                                w.WriteAttributeString("demandline", "false");
                            w.WriteString(messagedetails.Line);
                            w.WriteEndElement();
                        }
                        
                        // An empty or null message body ends the loop with NoSMSBody. There are no
                        // attachments on this path.
                        if (!String.IsNullOrEmpty(messagedetails.MessageContent))
                        {
                            //SMS is text, ensure it has text encoding
                            try
                            {
                                // GetTempFileName creates an empty, uniquely named file.
                                // FileMode.Create then truncates it and the text is written into
                                // it. The StreamWriter uses Encoding.UTF8, which writes a
                                // byte-order mark first.
                                string tempfilepath = Path.GetTempFileName();
                                using (StreamWriter fr = new StreamWriter(new FileStream(tempfilepath, FileMode.Create), System.Text.Encoding.UTF8))
                                {
                                    fr.Write(messagedetails.MessageContent);
                                }
                                w.WriteStartElement("bodyfile");
                                // The type is always text/plain because the body is written from a
                                // string, whatever the content looks like.
                                w.WriteAttributeString("type", "text/plain");
                                w.WriteString(tempfilepath);
                                w.WriteEndElement();
                            }
                            catch (IOException e)
                            {
                                _log.ErrorFormat("writing temporary file for message body failed, exception:{0}", e.Message);
                                fmres = FMResult.FileDataError;
                                break;
                            }
                        }
                        else
                        {
                            _log.Error("No SMS Body!");
                            fmres = FMResult.NoSMSBody;
                            break;
                        }
                        w.WriteEndElement();//end fields tag

                        //write recipients and message
                        w.WriteStartElement("recipients");
                        w.WriteStartElement("sms");
                        w.WriteStartElement("recipient");
                        if (!String.IsNullOrEmpty(recipient.FirstName))
                            w.WriteElementString("firstname", recipient.FirstName);
                        if (!String.IsNullOrEmpty(recipient.LastName))
                            w.WriteElementString("lastname", recipient.LastName);
                        if (!String.IsNullOrEmpty(recipient.Company))
                            w.WriteElementString("company", recipient.Company);
                        if (!String.IsNullOrEmpty(recipient.Department))
                            w.WriteElementString("department", recipient.Department);
                        // A missing SMS number stops the loop and reports NoFaxNumber, the same
                        // status the fax path uses for a missing fax number.
                        if (!String.IsNullOrEmpty(recipient.SMSNumber))
                            w.WriteElementString("smsnumber", recipient.SMSNumber);
                        else
                        {
                            _log.Error("No sms number specified. SMS number is required");
                            fmres = FMResult.NoFaxNumber;
                            break;
                        }
                        if (!String.IsNullOrEmpty(recipient.PhoneNumber))
                            w.WriteElementString("voicenumber", recipient.PhoneNumber);
                        if (!String.IsNullOrEmpty(recipient.Email))
                            w.WriteElementString("emailaddress", recipient.Email);
                        w.WriteEndElement(); //end recipient tag
                        w.WriteEndElement(); //end sms tag
                        w.WriteEndElement(); //end recipients tag
                        w.WriteEndElement(); //end dornenixdata tag

                        w.WriteEndDocument();
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormat("SMS SendFax exception: {0}", e.Message);
                        fmres = FMResult.Failure;
                    }
                }

                if (fmres == FMResult.Success)
                {
                    try
                    {
                        // This works like the fax move: an existing file with the same name makes
                        // the move throw, which becomes Failure with no job id.
                        File.Move(temporaryfilepath, pickupfile);
                        JobID fjid = new JobID();
                        // The SMS number is paired with the counter uid. This uid never passes
                        // through the database engine.
                        fjid.Recipient = recipient.SMSNumber;
                        fjid.UID = uid;
                        list_of_jobids.Add(fjid);
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormat("Failed moving generated sms XML API file '{0}' exception: {1}", pickupfile, e.Message);
                        fmres = FMResult.Failure;
                    }
                }
                else
                {
                    // The failed recipient's temp XML is deleted, and any body text file it wrote
                    // stays in the temp folder.
                    File.Delete(temporaryfilepath);
                }
            }
            // This holds only the recipients whose XML reached the pickup folder, in recipient
            // order.
            jobids = list_of_jobids.ToArray();

            return fmres;
        }
    }
}
