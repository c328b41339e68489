using System;

namespace LANDETRO.FM.ML.WSAPI.Base
{
    /// <summary>
    /// Interface containing the methods to define the retention policy.
    /// </summary>
    public interface IRetention
    {
        /// <summary>
        /// The moveaway and notifications spans set the retention timing, so Init comes before
        /// Start.
        /// </summary>
        bool Init(IDBReceiveFaxes dbrecvengine, IDBSendingFaxes dbsendengine, TimeSpan moveaway, TimeSpan notifications);
        
        bool Start();

        void Stop();

        /// <summary>
        /// Takes the faxes returned through DeleteUserData's out array.
        /// </summary>
        void RetentionPolicyForDeletedUserFax(DBReceivedFax[] deletedfaxes);
     
    }
}
