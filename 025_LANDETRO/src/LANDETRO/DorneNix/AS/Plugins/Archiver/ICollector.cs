using System;

using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Raised with the path of an envelope file that is ready to process.
    /// </summary>
    public delegate void FileDetected(String path);
   
    /// <summary>
    /// Watches for envelope files; its scheduler drives the polling, and OnReconnection asks for
    /// connections to be re-established.
    /// </summary>
    internal interface ICollector : IDisposable
    {
        IScheduler GetSechduler();
        
        event FileDetected OnFileDetected;
        event SimpleCB OnReconnection;
    }
}
