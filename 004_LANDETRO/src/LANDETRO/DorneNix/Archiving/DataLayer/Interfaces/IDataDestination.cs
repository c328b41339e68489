using System;
using System.Collections.Generic;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections;

using IL.PhoneNumberLib;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Interfaces
{
  /// <summary>
  /// An interface that contains method definitions that will be implemented by objects that store archived data
  /// </summary>
  public interface IDataDestination : IDataStore, IDisposable
  {
    /// <summary>
    /// Tells callers whether list inserts can be sent as a single bulk operation.
    /// </summary>
    bool SupportBulkInserts
    {
      get;
    }
    /// <summary>
    /// Inserts a new SMS record.
    /// </summary>
    /// <param name="sms">SMS object containing record data.</param>
    /// <returns>
    ///		True if insert is successful, false otherwise.
    /// </returns>
    bool InsertSMS(BaseSMS sms);
    /// <summary>
    /// Inserts several SMS records; returns true when all were stored.
    /// </summary>
    bool InsertSMS(IList<BaseSMS> smsList);

    /// <summary>
    /// Inserts several fax records; returns true when all were stored.
    /// </summary>
    bool InsertFax(IList<BaseFax> faxList);
    /// <summary>
    /// Inserts a new archived fax in the Archiving Storage.
    /// </summary>
    /// <param name="fax">Archived fax object containing record data.</param>
    /// <returns>True if insert is successful, false if otherwise.</returns>
    bool InsertFax(BaseFax fax);



    /// <summary>
    /// Inserts the fax and then its attachments; an attachment failure is reported through
    /// attachmentError rather than thrown, so the return value covers the fax record.
    /// </summary>
    bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentError);

    /// <summary>
    /// Inserts a new archived attachment in the Archiving Storage.
    /// </summary>
    /// <param name="attachment">Archived attachment object containing record data.</param>
    /// <returns>True if insert is successful, false if otherwise.</returns>
    bool InsertFaxAttachment(BaseFaxAttachment attachment);

    /// <summary>
    /// Inserts several attachments; a duplicate key may surface as ItemSignatureFoundException.
    /// </summary>
    bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments);
  }
}
