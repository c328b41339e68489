using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using System;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Copies each section of an envelope into every store the connection manager holds, recording
    /// per-store progress in the section's ArchivedList.
    /// </summary>
    internal class Archiver : IArchiver, IDisposable
    {
        private IConnectionManager _manager { get; set; }

        public Archiver(IConnectionManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// A failure in one store is logged and the loop moves on, so the other stores are still
        /// attempted for the same section.
        /// </summary>
        public virtual void Archive(Envelope envelope)
        {
            foreach (var section in envelope.Sections)
            {
                foreach (var connection in _manager.Connections)
                {
                    var value = connection.ConnectionString.DataStoreType;

                    ArchiveState result;

                    // The state for a store type is created once and reused on later passes, so
                    // work already done there is skipped.
                    if (!section.ArchivedList.ContainsKey(value))
                    {
                        result = new ArchiveState();
                        section.ArchivedList.Add(value, result);
                    }
                    else
                        result = section.ArchivedList[value];

                    // Set before connecting, so ArchiveTo names the store being tried even when
                    // that attempt fails.
                    section.Data.ArchiveTo = value;
                    try
                    {
                        // connect if not already connected
                        if (!connection.isConnected)
                        {
                            if (!connection.Connect())
                            {
                                Logger.Instance.ErrorFormat("Archiver::Archive: [{0}] not connected.", value);
                                // The store is skipped for this section only, and the next section
                                // tries to connect again.
                                continue;
                            }
                        }
                        ArchiveSection(section, connection, result);
                    }
                    catch (DataStoreLimitException dsle)
                    {
                        Logger.ArchiveLogger.ErrorFormat("Archiver::Archive[{0}]: failed to archive into data-store [{1}] --- data-store full [Size: {2}MB] [Limit: {3}MB]", envelope.FileName, value, dsle.Size, dsle.SizeLimit);
                    }
                    catch (Exception e)
                    {
                        Logger.ArchiveLogger.ErrorFormat("Archiver::Archive[{0}]: failed to archive into data-store [{1}] --- un-handled exception: [{2}]", envelope.FileName, value, e.Message);
                        Logger.ArchiveLogger.Error("Archiver::Archiver::Exception: ", e);
                    }
                }
            }

            // Stays a .processing file when it closes; if it cannot close, it is renamed to
            // .failed (Move is given 100 and 10).
            if (!envelope.TryClose(_manager.Connections, false))
            {
                if (!RedundantFileOperations.Move(envelope.BasePath, envelope.BasePath.Replace(".processing", ".failed"), 100, 10))
                    Logger.ArchiveLogger.ErrorFormat("Archiver::Archive[{0}]: failed to rename file from *.processing to *.failed.", envelope.FileName);
            } 

        }

        /// <summary>
        /// An upload error drops and reopens the connection, then retries the section once; any
        /// other error except a store-full one marks the connection lost before rethrowing.
        /// </summary>
        private void ArchiveSection(Section section, IConnection conn, ArchiveState state)
        {
            try
            {
                if (section == null || conn == null || state == null)
                    throw new ArgumentNullException("Archiver::ArchiveSection: invalid argument(s).");

                DoArchive(section, conn, state);
            }
            catch (DataStoreLimitException)
            {
                // A store-full error is rethrown without NotifyConnectionLost, since the
                // connection itself still works.
                throw;
            }
            catch (ArchiverUploadException)
            {
                Logger.ArchiveLogger.ErrorFormat("Archiver::Archive[{0}]: ArchiverUploadException, exception, disconnecting and trying again.", section.Parent.FileName);
                conn.Disconnect();
                if (!conn.Connect())
                {
                    // This is a plain Exception, so it is caught by the Archive loop rather than
                    // the general handler below.
                    throw new Exception("Failed to re-connect");
                }

                // One retry; a second failure goes to the Archive loop.
                DoArchive(section, conn, state);
            }
            catch (Exception)
            {
                conn.NotifyConnectionLost();

                throw;
            }
        }

        private void DoArchive(Section section, IConnection conn, ArchiveState state)
        {
            if (section.Data is BaseSMS)
            {
                ArchiveSMSElement(section, conn, state);
                return;
            }

            if (section.Data is BaseFax)
            {
                ArchiveFaxElement(section, conn, state);
                return;
            }

            throw new Exception("Element type not supported.");
        }

        private void ArchiveSMSElement(Section item, IConnection value, ArchiveState state)
        {
                // One flag being set is enough to treat the SMS as stored, since it is written in
                // a single insert; both are set so the state stays consistent.
                if ((state.MetaData || state.Data))
                {
                    state.MetaData = state.Data = true;
                    Logger.ArchiveLogger.Info("Archiver::ArchiveSMSElement: sms element already archived in this datastore, skipping.");
                    return;
                }

                if (value.Destination.InsertSMS((BaseSMS)item.Data))
                {
                    state.MetaData = state.Data = true;
                    item.SaveStatusChanges();
                    Logger.ArchiveLogger.InfoFormat("Archived SMS element from envelope [{0}] into data-store [{1}].", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                }
                else
                    throw new Exception("insert sms returned an invalid value.");
        }

        private void ArchiveFaxElement(Section item, IConnection value, ArchiveState state)
        {
            // Both flags must be set; with only MetaData set, the attachment upload below can
            // still be done.
            if (state.Data && state.MetaData)
            {
                Logger.Instance.InfoFormat("Archiver::ArchiveFaxElement: fax element from envelope [{0}] into data-store [{1}] ALREADY archived.", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                return;
            }

            // A NONDB store takes the record and its attachments in one call; an attachment error
            // leaves Data false, so a later pass tries again.
            if (value.Destination.GetUnderlyingStorageType == EnumDataStoreType.MArc)
            {
                Exception exception;
                if (value.Destination.InsertFax((BaseFax)item.Data, item.ReferencedItems, out exception))
                {
                    state.MetaData = true;
                    if (exception != null)
                    {
                        Logger.ArchiveLogger.ErrorFormat("Archiver::ArchiveFaxElement: failed to insert associated attachments of fax element [{0}] into datastore [{1}]", item.Parent.BasePath, value);
                        Logger.ArchiveLogger.Error(exception);
                    }
                    else
                        state.Data = true;
                    Logger.ArchiveLogger.InfoFormat("Archived fax element from envelope [{0}] into data-store [{1}].", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                    item.SaveStatusChanges();
                    return;
                }
                else
                    throw new Exception("InsertFax returned an invalid value.");
            }

            // Otherwise metadata and attachments are two steps, each tracked by its own flag, so a
            // pass after a failure resumes where the last one stopped.
            try
            {
                if (!state.MetaData)
                {
                    if (value.Destination.InsertFax((BaseFax)item.Data))
                    {
                        state.MetaData = true;
                        item.SaveStatusChanges();
                        Logger.ArchiveLogger.InfoFormat("Archived fax element METADATA from envelope [{0}] into data-store [{1}].", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                    }
                    else
                        throw new Exception("InsertFaxs returned an invalid value.");
                }
				else
					Logger.Instance.InfoFormat("Archiver::ArchiveFaxElement: fax element METADATA from envelope [{0}] into data-store [{1}] already archived.", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);

                // Attachments are uploaded only after the metadata is stored.
                if (!state.Data && state.MetaData)
                {
                    if (item.ReferencedItems.Count > 0 && !value.isMetaOnly)
                    {
						// Data stays false here, so the attachments are tried again on a later
						// pass.
						if (!value.Archiving)
						{
							Logger.Instance.WarnFormat("Archiver::ArchiveFaxElement: underlying [{0}] connection, not connected to archive data-store. ", value.Destination.GetUnderlyingStorageType);
						}
                        else if (value.Destination.InsertFaxAttachment(item.ReferencedItems))
                        {
                            state.Data = true;
                            Logger.ArchiveLogger.InfoFormat("Archived fax element DATA from envelope [{0}] into data-store [{1}].", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                        }
                        else
                            throw new Exception("InsertFaxAttachments returned an invalid value.");
                    }
                    else
                        state.Data = true;
                }
                else if (state.Data)
                {
                    Logger.Instance.InfoFormat("Archiver::ArchiveFaxElement: fax element DATA from envelope [{0}] into data-store [{1}] ALREADY archived.", item.Parent.FileName, value.Destination.GetUnderlyingStorageType);
                }
            }
            finally
            {
                // Runs even when an insert throws, so flags set before the failure are saved.
                item.SaveStatusChanges();
            }
        }

        public void Reconnect() { _manager.Reconnect(); }
        public void Dispose() { _manager.Dispose(); }
    }
}
