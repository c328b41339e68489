namespace LANDETRO.FM.ML.WSAPI.Base
{
    /// <summary>
    /// Interface containing the methods to send a Fax using Message Queuing.
    /// </summary>
    public interface IMSMQMonitor
    {
        /// <summary>
        /// Init supplies the status store, so it has to succeed before Start.
        /// </summary>
        bool Init( IDBSendingFaxes DBEngine);

        bool Start();

        void Stop();
    }
}
