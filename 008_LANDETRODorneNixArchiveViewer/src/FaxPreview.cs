using System;
using System.Resources;
using System.Diagnostics;
using System.IO;
using System.Xml;

using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.ArchiveViewer
{
    class FaxPreview
    {
        protected static ILogger _log = LogManager.GetLogger("ArchiveViewer");
        /// <summary>
        /// Not referenced in the code shown; WaitForExit is called with no timeout.
        /// </summary>
        private const int PROCTIMEOUT = 5000;
        /// <summary>
        /// The file extension the pickup folder expects for XML API submission files.
        /// </summary>
        protected const string XMLAPISUBMITEXTENSION = "wsxml";

        /// <summary>
        /// Opens the file through its shell association and blocks until that process exits.
        /// bDeleteFax tells the caller whether the file can be removed afterwards.
        /// </summary>
        public static bool PreviewFax(string faxFile, out bool bDeleteFax)
        {
            bDeleteFax = true;
            try
            {
                _log.Info("PreviewFax: Open fax image: " + faxFile);
                // Process.Start returns null when an already running application handles the file,
                // so no process can be waited on.
                Process FaxProc = Process.Start(faxFile);
                if (FaxProc == null)
                {
                    _log.Info("PreviewFax:: Process.Start -> returned NULL.");
                    bDeleteFax = false;
                    // Counted as success because the file was handed off, but it is kept for the
                    // viewer that still holds it.
                    return true;
                }
                FaxProc.WaitForExit();
                FaxProc.Close();  
                return true;              
            }
            catch (Exception Ex)
            {
                _log.Info("PreviewFax:: Failed with exception: " + Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a dornenixdata XML file in the temp folder and then moves it into PickupFolder,
        /// so the file appears there only once it is complete. Returns false on any exception.
        /// </summary>
        public static bool ResendFax(OutboundFaxDetails Fax, string ImageFile, 
            string PickupFolder)
        {
            try
            {
                // A local lookup by base name, used only for the missing-sender-email message.
                ResourceManager rm = new ResourceManager("LANDETRO.DorneNix.ArchiveViewer.ArchiveViewerFormStrings",
                    typeof(DetailsForm).Assembly);
                string sTmpFile = Path.GetTempFileName();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("      ");
                XmlWriter ResendWriter = XmlWriter.Create(sTmpFile, settings);
                ResendWriter.WriteStartDocument();
                ResendWriter.WriteStartElement("dornenixdata");

                // the fields
                ResendWriter.WriteStartElement("fields");
                ResendWriter.WriteStartElement("subject");
                ResendWriter.WriteString(Fax.Subject);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("source");
                ResendWriter.WriteString("FMArchiver");
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("billingcode");
                ResendWriter.WriteString(Fax.BillingCode);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("faxline");
                ResendWriter.WriteString(Fax.Line.ToString());
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("attachment");
                // The attachment is the path of the image file fetched from the archive, so that
                // file must still exist when the server picks up the submission.
                ResendWriter.WriteString(ImageFile);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("resolution");
                ResendWriter.WriteString("high");
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();

                // sender
                ResendWriter.WriteStartElement("sender");
                // break up name
                string FullName = Fax.SenderName.Trim();
                // The last space splits the name: "Anna Maria Lopez" gives first name "Anna Maria"
                // and last name "Lopez".
                int i = FullName.LastIndexOf(' ');
                string sSenderFirstName;
                string sSenderLastName;
                if (i >= 0)
                {
                    sSenderFirstName = FullName.Substring(0, i);
                    sSenderLastName = FullName.Substring(i + 1);
                }
                else                                            // if sender has only one name, put it in the last name
                {
                    sSenderFirstName = "";
                    sSenderLastName = FullName;
                }
                ResendWriter.WriteStartElement("firstname");
                ResendWriter.WriteString(sSenderFirstName);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("lastname");
                ResendWriter.WriteString(sSenderLastName);
                ResendWriter.WriteEndElement();
                // email address
                ResendWriter.WriteStartElement("emailaddress");
                // A null SenderEmail or SenderName throws here and is reported only as a failed
                // resend.
                string sEmail = Fax.SenderEmail;
                sEmail = sEmail.Trim();
                // some special ones. If email is missing, use the name        
                if(sEmail.Length <= 0 && 
                   sSenderLastName == "__Text_API__@DorneNix")
                {
                    sEmail = sSenderLastName;
                }
                else if(sEmail.Length <= 0)
                {
                    // The writer is closed and the temp file removed before throwing, so a missing
                    // email leaves no partial file; other exceptions leave the temp file behind.
                    ResendWriter.WriteEndElement();
                    ResendWriter.Close();
                    File.Delete(sTmpFile);
                    throw new Exception(rm.GetString("strErrNoSenderEmail"));
                }
                ResendWriter.WriteString(sEmail);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();

                // recipient
                ResendWriter.WriteStartElement("recipients");
                ResendWriter.WriteStartElement("fax");
                ResendWriter.WriteStartElement("recipient");
                FullName = Fax.RecipientName.Trim();
                i = FullName.LastIndexOf(' ');
                string sRecipientFirstName;
                string sRecipientLastName;
                if (i >= 0)
                {
                    sRecipientFirstName = FullName.Substring(0, i);
                    sRecipientLastName = FullName.Substring(i + 1);
                }
                else                                            // if recipient has only one name, put it in the last name
                {
                    sRecipientFirstName = "";
                    sRecipientLastName = FullName;
                }
                ResendWriter.WriteStartElement("firstname");
                ResendWriter.WriteString(sRecipientFirstName);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("lastname");
                ResendWriter.WriteString(sRecipientLastName);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("company");
                ResendWriter.WriteString(Fax.RecipientCompany);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteStartElement("faxnumber");
                ResendWriter.WriteString(Fax.RecipientNumber);
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndElement();
                ResendWriter.WriteEndDocument();
                ResendWriter.Flush();
                ResendWriter.Close();

                // The temp file's random base name is kept with the submission extension, e.g.
                // "tmp1A2B.tmp" becomes "tmp1A2B.wsxml" in PickupFolder.
                string sDestFile = Path.Combine(PickupFolder, Path.GetFileNameWithoutExtension(sTmpFile) + "." + XMLAPISUBMITEXTENSION);
                // File.Move throws if a file with that name already exists in the destination.
                File.Move(sTmpFile, sDestFile);
                _log.Info(string.Format("ResendFax: XML API file '{0}' submitted", sDestFile));

                return true;

            }
            catch (Exception Ex)
            {
                _log.Info(string.Format("ResendFax:: Failed with exception: {0}", Ex.Message));
                return false;
            }
        }
    }
}
