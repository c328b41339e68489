using System;
using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Raised with an envelope whose attachments and phone codes are already filled in.
    /// </summary>
    public delegate void ProcessingReady(Envelope envelope);

	internal interface IProcessor
	{
		void Process(String path);

        event ProcessingReady ProcessedItem;
    } 
}
