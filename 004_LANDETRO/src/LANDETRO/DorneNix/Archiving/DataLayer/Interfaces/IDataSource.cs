using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Interfaces
{
  /// <summary>
  /// An interface that contains method definitions that will be implemented by objects that archived data is read from
  /// </summary>
  public interface IDataSource: IDataStore, IDisposable
  {
    /// <summary>
    /// Maps each record identifier in the given table to an integer value.
    /// </summary>
    Dictionary<double, int> RetrieveRecordIdentifiers(EnumSourceTables tableType);

    /// <summary>
    /// Counts records in the table; a lastID counts only those after it, and null counts all.
    /// </summary>
    long RetrieveRecordCount(EnumSourceTables tableType, string lastID = null);

    #region Data Extraction methods
    /// <summary>
    /// Returns a list of fax records with a paging mechanism.
    /// </summary>
    /// <param name="pagingSize">Paging size indicating the number of records that will be returned in the list</param>
    /// <param name="lastID">ID of the last record already read</param>
    /// <param name="tableType">Table to read from</param>
    /// <returns>
    ///   list of fax objects
    /// </returns>
    IList<BaseFax> GetFaxRecords(long pagingSize, string lastID, EnumSourceTables tableType);
    /// <summary>
    /// Returns a list of SMS with a paging mechanism.
    /// </summary>
    /// <param name="pagingSize">Paging size indicating the number of records that will be returned in the list</param>
    /// <param name="lastID">ID of the last record already read</param>
    /// <param name="tableType">Table to read from</param>
    /// <returns>
    ///   list of SMS objects
    /// </returns>
    IList<BaseSMS> GetSMSRecords(long pagingSize, string lastID, EnumSourceTables tableType);

    /// <summary>
    /// Returns a list of attachments of the specified fax
    /// </summary>
    /// <param name="tableType"></param>
    /// <param name="fax">fax whose attachments are returned</param>
    /// <returns></returns>
    IList<BaseFaxAttachment> GetFaxAttachments(EnumSourceTables tableType, BaseFax fax);
    #endregion

    #region verification methods
    /// <summary>
    /// Checks the schema of one source table.
    /// </summary>
    bool ValidateSchema(EnumSourceTables tableType);
    #endregion
  }
}
