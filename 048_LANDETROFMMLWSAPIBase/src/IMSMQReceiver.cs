namespace LANDETRO.FM.ML.WSAPI.Base
{   
    /// <summary>
    /// Interface containing the methods to Faxes from commsserver using Message queuing.
    /// </summary>
    public interface IMSMQReceiver
    {
        /// <summary>
        /// Init supplies the store and the retention manager, so it has to succeed before Start.
        /// </summary>
        bool Init(IDBReceiveFaxes DBEngine,IRetention RetentionManager);

        bool Start();

        void Stop();
    }
}
