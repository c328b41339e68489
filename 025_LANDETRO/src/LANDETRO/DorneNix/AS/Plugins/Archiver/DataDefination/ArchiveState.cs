using System;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
namespace LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination
{
    /// <summary>
    /// This tracks one datastore's progress: whether the fax's meta-data and its data have each
    /// been archived there.
    /// </summary>
    public class ArchiveState
    {

        public Boolean MetaData { get; set; }
        public Boolean Data { get; set; }

        public ArchiveState() { }

    }
}
