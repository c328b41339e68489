namespace LANDETRO.DorneNix.Archiving.Migration.Core
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;

    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.Archiving.DataLayer.Common;
    using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections;
    using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
    using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
    using LANDETRO.DorneNix.Archiving.Migration.Core.Other;

    /// <summary>The duplicate handler.</summary>
    internal class DuplicateHandler
    {
        #region Fields

        /// <summary>
        /// Target for valid duplicates when the source is not cleaned; may be null when
        /// _cleanSource is true, since only the merge path reads it.
        /// </summary>
        private IDataDestination _destination;

        /// <summary>The _logger.</summary>
        private ILogger _logger;

        /// <summary>if true, duplicate items are deleted from the source, otherwise they are inserted into the destination</summary>
        private bool _cleanSource;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="DuplicateHandler"/> class. Default constructor</summary>
        /// <param name="logger">The instance of ILogger</param>
        /// <param name="dest">The destination, required when the source is not cleaned.</param>
        /// <param name="cleanSource">if true, duplicates are deleted from the source.</param>
        public DuplicateHandler(ILogger logger, IDataDestination dest, bool cleanSource)
        {
            if (logger == null)
            {
                throw new ArgumentNullException();
            }

            // The destination is optional only in clean mode, because otherwise merged faxes must
            // be inserted somewhere.
            if (!cleanSource && dest == null)
            {
                throw new ArgumentNullException();
            }

            this._logger = logger;
            this._destination = dest;
            this._cleanSource = cleanSource;
        }

        #endregion

        #region Public Methods

        /// <summary>checks and handles duplicated IDs from the source</summary>
        /// <param name="failurePath">
        /// The path in where the invalid faxes will be places. if null, the faxes will be deleted
        /// without backup
        /// </param>
        /// <param name="source">IdbConnection as the source</param>
        /// <param name="numberDuplicates">returns the number of items that were handle, valid+invalid</param>
        /// <param name="table">specifies which table to clean, if not specified all tables are procesed.</param>
        /// <returns>true if duplicated failed are handled ok.</returns>
        public bool HandleDuplicateIDs(string failurePath, LegacyBase source, out long numberDuplicates, EnumSourceTables? table = null)
        {
            var returnValue = false;
            numberDuplicates = 0;
            try
            {
                // The base folder is created up front so the per-table subfolders below can be
                // created inside it.
                if (!Directory.Exists(failurePath))
                {
                    Directory.CreateDirectory(failurePath);
                }

                var tempDuplicatesCount = 0L;

                // fax type is bot inbound and outbound.
                if (table == null)
                {
                    // With no table given, both inbound and outbound fax tables are processed,
                    // inbound first.
                    tempDuplicatesCount += FaxHandleDuplicateForTable(failurePath + "\\FIN\\", EnumSourceTables.FaxIn, source);
                    tempDuplicatesCount += FaxHandleDuplicateForTable(failurePath + "\\FOUT\\", EnumSourceTables.FaxOut, source);
                }
                else if (table == EnumSourceTables.FaxIn)
                {
                    tempDuplicatesCount += FaxHandleDuplicateForTable(failurePath + "\\FIN\\", EnumSourceTables.FaxIn, source);
                }
                else if (table == EnumSourceTables.FaxOut)
                {
                    tempDuplicatesCount += FaxHandleDuplicateForTable(failurePath + "\\FOUT\\", EnumSourceTables.FaxOut, source);
                }

                // Duplicate SMS rows are only touched in clean mode, and then for both directions
                // regardless of the table argument.
                if (this._cleanSource)
                {
                    // Inbound and outbound SMS share one SMS folder, so their CSV records end up
                    // side by side.
                    tempDuplicatesCount += SmsHandleDuplicateForTable(failurePath + "\\SMS\\", EnumSourceTables.SmsIn, source);
                    tempDuplicatesCount += SmsHandleDuplicateForTable(failurePath + "\\SMS\\", EnumSourceTables.SmsOut, source);
                }

                // The count is only reported when every step succeeded; on any exception it stays
                // 0 and false is returned.
                numberDuplicates = tempDuplicatesCount;
                returnValue = true;
            }
            catch (Exception ex)
            {
                this._logger.Error("DuplicateHandler::HandleDuplicateIDs: failed to clean database.", ex);
            }

            return returnValue;
        }

        #endregion

        #region Methods

        /// <summary>Checks for duplicated ids in the source table, for direction, faxes are handled in to separate steps.</summary>
        /// <param name="failurePath">
        /// The path in where the invalid faxes will be places. if null, the faxes will be deleted
        /// without backup.
        /// </param>
        /// <param name="direction">The direction of the fax to be handled.</param>
        /// <param name="source">The source IDbConnection</param>
        /// <returns>Returns the amount of duplicates that have been fixed. </returns>
        private long FaxHandleDuplicateForTable(string failurePath, EnumSourceTables direction, LegacyBase source)
        {
            if (!Directory.Exists(failurePath))
            {
                Directory.CreateDirectory(failurePath);
            }

            this._logger.InfoForce("DuplicateHandler::FaxHandleDuplicateForTable: removing duplicate IDs for [{0}] [{1}]. (DEALING WITH SUPERBUG)", direction.ToString(), this._cleanSource ? "deleting rows." : "inserting rows into destination.");

            // proccess duplicate faxes that are not archived step one.
            var cachedItems = 0L;
            // Step one runs inside one transaction so that a failure rolls back every delete made
            // for this table.
            using (var transaciton = source.CreateTransaction())
            {
                try
                {
                    // The callback writes each invalid duplicate to the failure folder and, in
                    // clean mode, deletes it; the return value is the count reported by this
                    // method.
                    cachedItems = source.GetInvalidDuplicateMetaData(
                                    direction,
                                    this.HandleInvalidDuplicateFax,
                                    failurePath,
                                    transaciton);
                                    
                    transaciton.Commit();
                }
                catch (Exception)
                {
                    transaciton.Rollback();
                    throw;
                }
            }

            this._logger.InfoForce("DuplicateHandler::FaxHandleDuplicateForTable: number of items moved to cache {0} (SUPERBUG OK)", cachedItems);

            // process duplicated faxes that are archived, merging them together.
            var duplicateMerged = 0L;

            // needs to be done only for handling inbound faxes since outbound do not support the 70cp feature.
            if (direction == EnumSourceTables.FaxIn)
            {
                this._logger.InfoForce("DuplicateHandler::FaxHandleDuplicateForTable: starting step two: merge valid duplicated entries.");
                using (var trans = source.CreateTransaction())
                {
                    try
                    {
                        // Merged items are logged but not added to the returned count.
                        duplicateMerged = source.GetValidDuplicateMetaData(this.HandleValidDuplicateFax, failurePath, trans);
                        trans.Commit();
                    }
                    catch (Exception)
                    {
                        trans.Rollback();
                        throw;
                    }
                }

                this._logger.InfoForce("DuplicateHandler::FaxHandleDuplicateForTable: step two completed [Merged Items: {0}]", duplicateMerged);
            }

            // validation step, check to see if there are still any object with dulicate ids, if there are, move these to CACHE or throw away.
            if (this._cleanSource)
            {
                // Any ID still duplicated after steps one and two is dumped and deleted; a failure
                // here is logged and swallowed so the earlier committed work stands.
                try
                {
                    var duplicatedIDs = source.GetDuplicates(direction, null);
                    this._logger.InfoForce("DuplicateHandler::FaxHandleDuplicateForTable: number of dupicates IDs left {0} ", duplicatedIDs.Length);
                    // The deletes are committed once every duplicated ID is handled.
                    using (var trans = source.CreateTransaction())
                    {
                        foreach (var id in duplicatedIDs)
                        {
                            var currentID = (double)id;
                            var duplicateditems = source.GetFaxItem(currentID, direction, trans);
                            foreach (var fax in duplicateditems)
                            {
                                this.HandleInvalidDuplicateFax(fax, source, failurePath, trans);
                            }
                        }

                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    this._logger.InfoForce("DuplicateHandler::DuplicateHandler: failed to confirm duplicate id count, skipping.", ex);
                }

            }

            // Only step one's count is returned, so a table with just merged items reports 0.
            return cachedItems;
        }

        /// <summary>Handles SMS duplicate IDs.</summary>
        /// <param name="failurePath">The path where the failed items will be placed.</param>
        /// <param name="direction">The direction of the SMS.</param>
        /// <param name="source">The source IDB connecton</param>
        /// <returns>Return the amount of duplicates that have been found.</returns>
        private long SmsHandleDuplicateForTable(string failurePath, EnumSourceTables direction, LegacyBase source)
        {
            if (!Directory.Exists(failurePath))
            {
                Directory.CreateDirectory(failurePath);
            }

            this._logger.InfoForce("DuplicateHandler::SmsHandleDuplicateForTable: removing duplicate IDs for [{0}]", direction.ToString());

            // The null transaction means each SMS delete stands on its own; an exception midway
            // leaves earlier deletes in place.
            var duplicatedIDs = source.GetDuplicates(direction, null);

            var cachedItems = 0L;
            foreach (var id in duplicatedIDs)
            {
                var currentID = (double)id;
                var duplicatedSms = source.GetSMSItem(currentID, direction, null);

                // Every row sharing the ID is written to CSV before one DeleteRow call removes
                // them all by ID.
                if (duplicatedSms.Count > 0)
                {
                    cachedItems += duplicatedSms.Count;
                    foreach (var sms in duplicatedSms)
                    {
                        MigrationFailure.WriteInCSV_SMSFailure(failurePath, sms);
                    }

                    source.DeleteRow(currentID, direction, null);
                }
            }

            this._logger.InfoForce("DuplicateHandler::SmsHandleDuplicateForTable: [{0}] duplicate sms found [{1}]", direction.ToString(), cachedItems);

            return cachedItems;
        }

        /// <summary>The handle duplicate fax.</summary>
        /// <param name="fax">The fax.</param>
        /// <param name="context">The client database code.</param>
        /// <param name="path">The path.</param>
        private void HandleInvalidDuplicateFax(BaseFax fax, LegacyBase context, string path, IDbTransaction transaction)
        {
            var sb = new StringBuilder(300);

            // we are dealing with batch deleted faxes
            var direction = fax is InboundFax ? EnumSourceTables.FaxIn : EnumSourceTables.FaxOut;
            // The attachment table is chosen from the fax's runtime type; any fax that is not
            // inbound is treated as outbound.
            var directionAttachment = fax is InboundFax ? EnumSourceTables.FaxIn_Attachment : EnumSourceTables.FaxOut_Attachment;

            var attachments = context.GetAttachments(fax, directionAttachment, transaction);

            for (var i = 0; i < attachments.Count; i++)
            {
                // Attachments with no file name or no data are skipped for disk output but still
                // go into the CSV record and the logged count.
                if (!string.IsNullOrWhiteSpace(attachments[i].Filename) && attachments[i].Data != null)
                {
                    // Prefixing OldID and the attachment index keeps file names unique, e.g. OldID
                    // 42, index 1, "a.pdf" becomes "42.1.a.pdf".
                    attachments[i].Filename = string.Format("{0}.{1}.{2}", fax.OldID, i, attachments[i].Filename);

                    sb.Clear();
                    // The path is expected to end with a separator, as the callers pass
                    // "...\\FIN\\" style folders.
                    sb.Append(path);
                    sb.Append(attachments[i].Filename);
                    var completefilePath = sb.ToString();
                    if (!File.Exists(path))
                    {
                        File.WriteAllBytes(completefilePath, attachments[i].Data);
                    }
                }
            }

            // Files and the CSV line are written before deleting so a backup exists for every
            // removed row.
            if (this._cleanSource)
            {
                // Both the fax row and its attachment rows are removed under the caller's
                // transaction, so a rollback restores both.
                context.DeleteRow(fax.OldID, direction, transaction);
                context.DeleteRow(fax.OldID, directionAttachment, transaction);
            }

            MigrationFailure.WriteInCSV_FaxFailure(path, fax, attachments);

            this._logger.InfoFormat(
                "DuplicateHandler::DuplicateFax: [{0}] duplicate fax found. [duplicate attachments: {1}]",
                direction.ToString(),
                attachments.Count());
        }

        /// <summary>Handles valid duplicated meta data, transfers this data to the destination.</summary>
        /// <param name="fax">The fax.</param>
        /// <param name="context">The context.</param>
        /// <param name="path">The path.</param>
        private void HandleValidDuplicateFax(BaseFax fax, LegacyBase context, string path, IDbTransaction transaction)
        {
            // we are dealing with batch deleted faxes
            var direction = fax is InboundFax ? EnumSourceTables.FaxIn : EnumSourceTables.FaxOut;
            var directionAttachment = fax is InboundFax ? EnumSourceTables.FaxIn_Attachment : EnumSourceTables.FaxOut_Attachment;

            try
            {
                // In clean mode the fax is deleted by OldID and then inserted again, leaving one
                // row in place of the duplicates.
                if (this._cleanSource)
                {
                    context.DeleteRow(fax.OldID, direction, transaction);
                    if (!context.InsertFax(fax, transaction))
                    {
                        throw new Exception("insert Fax Returned an invalid value");
                    }
                }
                else
                {
                    // Otherwise the fax and its attachments are copied to the destination and the
                    // source keeps its rows.
                    var attachments = context.GetAttachments(fax, directionAttachment, transaction);
                    if (!this._destination.InsertFax(fax))
                    {
                        throw new Exception("insert Fax Returned an invalid value");
                    }
                    
                    if (!this._destination.InsertFaxAttachment(attachments))
                    {
                        throw new Exception("insert Attachment Returned an invalid value");
                    }
                }
            }
            catch (ItemSignatureFoundException)
            {
                this._logger.Warn("HandleValidDuplicateFax: fax already archived, skipping.");
                return;
            }
            catch (Exception)
            {
                // Any other failure is rethrown so the caller rolls back the merge transaction.
                this._logger.Warn("ERROR: failed to insert fax into database.");
                throw;
            }
        }

        #endregion
    }
}
