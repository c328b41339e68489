using System;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Receives finished envelopes and can rebuild its data connections after they are lost.
    /// </summary>
    internal interface IArchiver : IDisposable
    {
        void Archive(Envelope envelope);     
        void Reconnect();
    }
}
