using System;
using System.Collections.Generic;

using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// One archive or reporting destination; Archiving, Reporting and isMetaOnly describe what it
    /// receives.
    /// </summary>
    public interface IConnection : IDisposable
    {
        IConnectionString ConnectionString { get; }
        IDataDestination Destination { get; }

        Boolean Archiving { get; }
        Boolean Reporting { get; }
        Boolean isMetaOnly { get; }
        Boolean isConnected { get; }

        Boolean Connect();
        void Disconnect();
        /// <summary>
        /// Marks the connection as lost, so the manager's Reconnect can bring it back.
        /// </summary>
        void NotifyConnectionLost();
    }

    /// <summary>
    /// Owns the connections and disposes them with itself.
    /// </summary>
    public interface IConnectionManager : IDisposable
    {
        List<IConnection> Connections { get;  }
        void Reconnect();
    }
}
