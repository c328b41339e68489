using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;
using LANDETRO.DorneNix.AS.Plugins.Archiver;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
using LANDETRO.DorneNix.Utilities;
using System.Xml.Serialization;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Turns a queued envelope file into an Envelope with attachments loaded and phone codes set,
    /// then raises ProcessedItem; any failure renames the file from .processing to .failed.
    /// </summary>
    internal class Processor : IProcessor
    {
        #region EVENTS

        public event ProcessingReady ProcessedItem;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Processes an envelope file, parsing it from XML.
        /// </summary>
        /// <param name="path">Path to file</param>
        public virtual void Process(String path)
        {
            try
            {
                Envelope envelopeItem = null;
                // Opened ReadWrite, not Read, so a writer still holding the file makes the open
                // fail and the retries run instead of reading a half-written envelope.
                using (var plStream = RedundantFileOperations.Open(path, FileAccess.ReadWrite, 100, 10))
                {
                    // The open helper returns null once its retries run out rather than throwing,
                    // so the null is turned into an exception here to reach the failed rename.
                    if (plStream == null)
                        throw new Exception("Failed to open envelope.");

                    XmlSerializer svr = new XmlSerializer(typeof(Envelope));
                    envelopeItem = svr.Deserialize(plStream) as Envelope;
                    // BasePath must be set before ProcessSections, since attachment paths are
                    // resolved against its directory.
                    envelopeItem.BasePath = path;                
                }

                // An envelope with no sections counts as a failure, so it gets renamed to failed
                // rather than archived empty.
                if (envelopeItem == null || envelopeItem.Sections.Count <= 0)
                    throw new Exception("Failed to parse envelope.");

                ProcessSections(envelopeItem);
                
                Logger.Instance.InfoFormat("Processor: processing ready [elements: {0}], sending to archiver.", envelopeItem.Sections.Count);

                // This throws NullReferenceException if no handler is subscribed, and the catch
                // below then marks the file as failed.
                ProcessedItem(envelopeItem);

            }
            catch(Exception exp)
            {
                Logger.Instance.ErrorFormat("Processor::Process::Exception: failed to process and parse envelope [{0}] [exception: {1}].", null == path ? "INVALID" : System.IO.Path.GetFileName(path), exp.Message);
				Logger.Instance.Error("Processor::Process::Exception: ", exp);
                // The rename only changes a ".processing" part of the name; a path without it is
                // moved onto itself.
                if(null == path || !RedundantFileOperations.Move(path, path.Replace(".processing", ".failed"), 100, 10))
					Logger.ArchiveLogger.ErrorFormat("Processor::Process[{0}]: failed to rename file from *.processing to *.failed.", null == path ? "INVALID" : path);
            }
        }
        
        #endregion #PUBLIC METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// One section of any type other than fax or SMS fails the whole envelope, and no part of
        /// it is archived.
        /// </summary>
        private void ProcessSections(Envelope envelope)
        {
            foreach (Section section in envelope.Sections)
            {
                if (section.Data is BaseFax)
                {
                    BaseFax faxItem = section.Data as BaseFax;
                    Transform(faxItem);
                    TransformFaxAttachments(section.ReferencedItems, envelope.BasePath, faxItem.ID);
                }
                else if (section.Data is BaseSMS)
                {
                    BaseSMS smsItem = section.Data as BaseSMS;
                    Transform(smsItem);
                }
                else
                    throw new Exception("Unsupported item type.");
            }
        }

        private void TransformFaxAttachments(List<BaseFaxAttachment> items, string xmlBasePath, Guid parentID)
        {
            foreach (BaseFaxAttachment attachment in items)
            {
                // this is necessary because Fax ID is not assigned to the attachment when it is placed in the list.
                // so, before it's inserted into the database, assign proper fax id
                attachment.ID = parentID;
                // The envelope stores attachment paths relative to its own folder, so "a.tif4"
                // next to "C:\q\e.processing" becomes "C:\q\a.tif4".
                attachment.FullPath = System.IO.Path.GetDirectoryName(xmlBasePath) + @"\" + attachment.FullPath.Trim();
                if (!System.IO.File.Exists(attachment.FullPath))
                {
                    Logger.Instance.ErrorFormat("Processor::transformFaxAttachments: could not find attachment for [{0}]. attachment: [path: {1}] [name: {2}]", xmlBasePath, attachment.FullPath, attachment.Filename);
                    throw new System.IO.FileNotFoundException("Referenced attachment not found.");
                }

                // An extension not listed here rejects the whole envelope, not just this
                // attachment.
                switch (System.IO.Path.GetExtension(attachment.FullPath).ToUpper().Trim())
                {
                    case ".TXT": attachment.AttachmentType = AttachmentType.TXT; break;
                    // Only the stored file name loses the 3/4 suffix; FullPath keeps the real
                    // extension so the file still loads.
                    case ".TIF4": attachment.AttachmentType = AttachmentType.TIF4; attachment.Filename = attachment.Filename.ToLowerInvariant().Replace(".tif4", ".tif"); break;
                    case ".TIF3": attachment.AttachmentType = AttachmentType.TIF3; attachment.Filename = attachment.Filename.ToLowerInvariant().Replace(".tif3", ".tif"); break;
                    case ".PDF": attachment.AttachmentType = AttachmentType.PDF; break;
                    // .FAX files are stored as TIF3.
                    case ".FAX": attachment.AttachmentType = AttachmentType.TIF3; break;
                    default: throw new Exception("Invalid attachment type.");
                }

                using (var fileStream = RedundantFileOperations.Open(attachment.FullPath, FileAccess.Read, 100, 10))
                {
                    if (null == fileStream)
                        throw new Exception(string.Format("Failed to load attachment[{0}]", attachment.FullPath));

                    byte[] data = new byte[fileStream.Length];
                    // A single Read call with a length cast to int limits attachments to under 2
                    // GB.
                    fileStream.Read(data, 0, (int) fileStream.Length);

                    attachment.Data = data;
                    attachment.Size = (int) fileStream.Length;
                }

            }
        }

        /// <summary>
        /// Phone code failures are only logged, so an SMS with a number that cannot be parsed is
        /// still archived, with default codes.
        /// </summary>
        private void Transform(BaseSMS sms)
        {
            //### Process phone numbers
            string RegionCode = "";
            int AreaCode = 0;
            int CountryCode = 0;
            try
            {
                if (sms is OutboundSMS)
                {
                    OutboundSMS item = sms as OutboundSMS;
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.Recipient, out RegionCode, out AreaCode, out CountryCode);
                    item.RecipientAreaCode = AreaCode;
                    item.RecipientCountryCode = CountryCode;
                    item.RecipientRegionCode = RegionCode;
                }
                else
                {
                    // Anything that is not an OutboundSMS is taken to be an InboundSMS.
                    InboundSMS item = sms as InboundSMS;
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.Sender, out RegionCode, out AreaCode, out CountryCode);
                    item.SenderAreaCode = AreaCode;
                    item.SenderCountryCode = CountryCode;
                    item.SenderRegionCode = RegionCode;
                }

            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("Processor::transform(SMS)::Exception: [{0}] {1}", e.GetType().ToString(), e.Message);
            }

        }

        /// <summary>
        /// As with SMS, a failed number lookup is logged and never stops archiving the fax.
        /// </summary>
        private void Transform(BaseFax fax)
        {
            //### Process phone numbers
            string RegionCode = "";
            int AreaCode = 0;
            int CountryCode = 0;
            try
            {
                if (fax is OutboundFax)
                {
                    OutboundFax item = fax as OutboundFax;
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.CalledNumber, out RegionCode, out AreaCode, out CountryCode);

                    //### Set phone code parts
                    item.CalledAreaCode = AreaCode;
                    item.CalledRegionCode = RegionCode;
                    item.CalledCountryCode = CountryCode;
                }
                else
                {
                    InboundFax item = fax as InboundFax;
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.CallerFaxNumber, out RegionCode, out AreaCode, out CountryCode);
                    
                    //### Set phone code parts
                    item.CallerAreaCode = AreaCode;
                    item.CallerRegionCode = RegionCode;
                    item.CallerCountryCode = CountryCode;
                }

            }
            catch (Exception e)
            {
                // Logged at info level, unlike the SMS case, so fax number failures do not show up
                // among errors.
                Logger.Instance.InfoFormat("Processor::transform(FAX)::Exception: [{0}] {1}", e.GetType().ToString(), e.Message);
            }
        }
       
        #endregion #PRIVATE METHODS 
    }
}
