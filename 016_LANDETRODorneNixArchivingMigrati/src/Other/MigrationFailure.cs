using System.IO;
using System.Text;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Utilities.Extensions;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Archiving.Migration.Core.Other
{
    internal static class MigrationFailure
    {
        /// <summary>
        /// Appends one line per failed SMS to a per-direction CSV under migrationFailPath. The path
        /// is joined by plain concatenation, so it must already end with a separator.
        /// </summary>
        public static void WriteInCSV_SMSFailure(string migrationFailPath, BaseSMS sms)
        {
            string strFileName = "";

            // Fields are appended with no separator here, so any delimiter must come from
            // ExtendedToString itself.
            StringBuilder strBuilder = new StringBuilder(400);
            
            strBuilder.Append(sms.ID.ExtendedToString());
            strBuilder.Append(sms.OldID.ExtendedToString());
            strBuilder.Append(sms.JobID.ExtendedToString());
            strBuilder.Append(sms.ProcessedDate.ExtendedToString());
            strBuilder.Append(sms.HostName.ExtendedToString());
            strBuilder.Append(sms.Subject.ExtendedToString());
            strBuilder.Append(sms.ErrorCode.ExtendedToString());
            strBuilder.Append(sms.ErrorDescription.ExtendedToString());
            strBuilder.Append(sms.MessageText.ExtendedToString());
            strBuilder.Append(sms.Recipient.ExtendedToString());
            strBuilder.Append(sms.Sender.ExtendedToString());
            strBuilder.Append(sms.StatusCode.ExtendedToString());
            strBuilder.Append(sms.TotalCharacters.ExtendedToString());
            strBuilder.Append(sms.TotalMessages.ExtendedToString());

            // Outbound is tested first; a type that is neither outbound nor inbound writes
            // nothing.
            if (sms is OutboundSMS)
            {
                OutboundSMS obj = sms as OutboundSMS;
                strBuilder.Append(obj.RecipientAreaCode.ExtendedToString());
                strBuilder.Append(obj.RecipientCountryCode.ExtendedToString());
                strBuilder.Append(obj.RecipientRegionCode.ExtendedToString());
                strBuilder.Append(obj.SubmissionType.ExtendedToString());
                strFileName = "SMSOutFailures.csv";
            }
            else if (sms is InboundSMS)
            {
                InboundSMS obj = sms as InboundSMS;
                strBuilder.Append(obj.SenderAreaCode.ExtendedToString());
                strBuilder.Append(obj.SenderCountryCode.ExtendedToString());
                strBuilder.Append(obj.SenderRegionCode.ExtendedToString());
                strFileName = "SMSInFailures.csv";
            }
            else
            {
                // Nothing is written for an unrecognised SMS type, so it leaves no trace in any
                // CSV.
                return; //invalid
            }

            // The second argument opens the file in append mode, creating it if absent, so
            // repeated failures accumulate in one file.
            using (StreamWriter myFile = new StreamWriter(migrationFailPath + strFileName, true))
            {

                myFile.WriteLine(strBuilder.ToString());
                myFile.Flush();
            }
        }

        /// <summary>
        /// Same layout as the SMS writer, plus the attachment file names at the end of the line.
        /// </summary>
        public static void WriteInCSV_FaxFailure(string migrationFailpath,  BaseFax fax, IList<BaseFaxAttachment> fax_attachments)
        {
            string strFileName = "";

            StringBuilder strBuilder = new StringBuilder(400);

            strBuilder.Append(fax.ID.ExtendedToString());
            strBuilder.Append(fax.OldID.ExtendedToString());
            strBuilder.Append(fax.JobID.ExtendedToString());
            strBuilder.Append(fax.ProcessedDate.ExtendedToString());
            strBuilder.Append(fax.HostName.ExtendedToString());
            strBuilder.Append(fax.StatusCode.ExtendedToString());
            strBuilder.Append(fax.LineType.ExtendedToString());
            strBuilder.Append(fax.Resolution.ExtendedToString());
            strBuilder.Append(fax.ArchiveTo.ExtendedToString());
            strBuilder.Append(fax.FaxName.ExtendedToString());
            strBuilder.Append(fax.Subject.ExtendedToString());
            strBuilder.Append(fax.Speed.ExtendedToString());
            strBuilder.Append(fax.Line.ExtendedToString());
            strBuilder.Append(fax.PagesTransferred.ExtendedToString());
            strBuilder.Append(fax.AttachmentsCount.ExtendedToString());
            strBuilder.Append(fax.CallDuration.ExtendedToString());

            // The direction decides both the extra columns and the target file, so the two files
            // hold rows of different widths.
            if (fax is OutboundFax)
            {
                OutboundFax obj = fax as OutboundFax;
                strBuilder.Append(obj.CalledCSID.ExtendedToString());
                strBuilder.Append(obj.FullSubject.ExtendedToString());
                strBuilder.Append(obj.BillingCode.ExtendedToString());
                strBuilder.Append(obj.SenderClip.ExtendedToString());
                strBuilder.Append(obj.CallerEmail.ExtendedToString());
                strBuilder.Append(obj.CallerName.ExtendedToString());
                strBuilder.Append(obj.CalledCompany.ExtendedToString());
                strBuilder.Append(obj.CalledNumber.ExtendedToString());
                strBuilder.Append(obj.CalledRegionCode.ExtendedToString());
                strBuilder.Append(obj.CalledCountryCode.ExtendedToString());
                strBuilder.Append(obj.TotalPages.ExtendedToString());
                strBuilder.Append(obj.Attempts.ExtendedToString());
                strBuilder.Append(obj.FaxPages.ExtendedToString());
                strBuilder.Append(obj.SubmissionType.ExtendedToString());

                strFileName = "FaxOutFailures.csv";
            }
            else if (fax is InboundFax)
            {
                InboundFax obj = fax as InboundFax;
                strBuilder.Append(obj.CallerCSID.ExtendedToString());
                strBuilder.Append(obj.RoutedTo.ExtendedToString());
                strBuilder.Append(obj.RoutedOCRText.ExtendedToString());
                strBuilder.Append(obj.CalledFaxNumber.ExtendedToString());
                strBuilder.Append(obj.CalledDtmfDID.ExtendedToString());
                strBuilder.Append(obj.CallerRegionCode.ExtendedToString());
                strBuilder.Append(obj.CallerAreaCode.ExtendedToString());
                strBuilder.Append(obj.CallerCountryCode.ExtendedToString());
                strBuilder.Append(obj.RoutingMechanism.ExtendedToString());
                strFileName = "FaxInFailures.csv";
            }
            else
            {
                return; //invalid
            }

            // A null list adds no attachment column; an empty list adds nothing either.
            if (fax_attachments != null)
            {
                for (int i = 0; i < fax_attachments.Count; i++)
                {
                    // Each name is prefixed with the failure folder, and names are joined by "|".
                    // For example, two attachments give "<path>a|<path>b" with no trailing bar.
                    strBuilder.Append(migrationFailpath + fax_attachments[i].Filename.ExtendedToString(' '));
                    if (i + 1 < fax_attachments.Count)
                    {
                        strBuilder.Append("|");
                    }
                }
            }


            using (StreamWriter myFile = new StreamWriter(migrationFailpath + strFileName, true))
            {
                myFile.WriteLine(strBuilder.ToString());
                myFile.Flush();
            }
        }
    }
}
