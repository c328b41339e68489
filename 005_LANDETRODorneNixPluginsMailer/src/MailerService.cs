using System;
using System.Collections.Generic;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Plugins.Mailer.Base;

namespace LANDETRO.DorneNix.Plugins.Mailer
{
    public class MailerService : WCFServiceBase, IMailer, IServiceBaseCommon, IDisposable
    {
        #region Private Members

        private bool disposed = false;
        private LANDETRO.Common.Logging.ILogger _logger;

        #endregion Private Members

        #region Constructor/Destructor

        public MailerService()
        {
            //initialize logging
            LANDETRO.Common.Logging.LogManager.Initialize(FMDirectory.RegistryConfigPath);
            // Logging is initialized from the registry path before the logger is fetched, so every
            // instance shares that setup.
            this._logger = LANDETRO.Common.Logging.LogManager.GetLogger("MailerService");
        }

        /// <summary>
        /// Queues an email to be sent
        /// </summary>
        /// <param name="templateName">The template name</param>
        /// <param name="tags">The tags to replace inside the email body</param>
        /// <param name="attachments">Files to attach</param>
        /// <returns>
        /// TRUE - email was successfully queued
        /// FALSE - there was an error queueing the email
        /// </returns>
        public bool SendEmail(string templateName, System.Collections.Specialized.StringDictionary tags, List<Plugins.Mailer.Base.Attachment> attachments = null)
        {
            try
            {
                Utilities.MailMessage message = new Utilities.MailMessage(
                        FMDirectory.TemplatesDirectory,
                        FMDirectory.PickupDirectory);
                // The template has to be filled before attachments are added and the message is
                // queued.
                message.Prepare(templateName, tags);

                //if we have any attachments
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (Base.Attachment att in attachments)
                    {
                        // The byte count is taken from att.Data itself, so an attachment with null
                        // Data throws and the whole email is not queued.
                        message.AddAttachment(att.FileName, att.Data, att.Data.Length);
                    }
                }
                return message.Queue();
            }
            catch (Exception e)
            {
                _logger.Error("SendEmail", e);
                // The exception is logged here and then rethrown, so a caller sees the failure as
                // an exception and never as a false return.
                throw;
            }
        }

        //dispose the service
        public void Dispose()
        {
            CleanUp(true);
            System.GC.SuppressFinalize(this);
        }

        private void CleanUp(bool disposing)
        {
            if (!this.disposed)
            {
                // Only a flag is set here; there are no resources to release, so calling it again
                // does nothing.
                this.disposed = true;
            }
        }
        ~MailerService()
        {
            CleanUp(false);
        }
        #endregion Constructor/Destructor

        #region Service Methods
        void LANDETRO.Common.WCF.Base.IServiceBaseCommon.Alive()
        {
            base.Alive();
        }
        #endregion Service Methods
    }
}
