using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces
{
    /// <summary>
    /// Records per-item progress so an interrupted migration can resume. Meta and data flags track
    /// the two parts of each item separately.
    /// </summary>
    internal interface ICache
    {
        /// <summary>
        /// The last ID processed is kept as a string and marks the resume point.
        /// </summary>
        string GetLastProcessedID();
        bool Insert(DataItem item, bool meta, bool data);
        bool Insert(DataItem[] items, bool meta, bool data);
        bool UpdateCurrentCached(bool data);
        void LoadCachedState(DataItem item, out bool meta, out bool data);
        void LoadCachedState(DataItem[] items, out bool meta, out bool data);
    }
}
