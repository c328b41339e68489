using System;
using System.Runtime.Serialization;

namespace LANDETRO.Common
{
    /// <summary>
    /// An exception that carries the key of its localized text and the event log ID of its error.
    /// Subclasses set both in their constructors; both travel with the exception when it is
    /// serialized, e.g. as the detail of a WCF fault.
    /// </summary>
    [Serializable]
    public class LocalizedException : Exception
    {
        #region Fields

        /// <summary>
        /// The key of the localized text, e.g. "ERROR.WCF.Unknown".
        /// </summary>
        protected string strLocalizedID;

        /// <summary>
        /// The event log ID of the error.
        /// </summary>
        protected int iEventID;

        #endregion

        #region Constructors

        /// <summary>
        /// An exception with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public LocalizedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// An exception with the given message and cause.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The exception that caused this one.</param>
        public LocalizedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor; restores the localized ID and the event ID.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The source of the data.</param>
        protected LocalizedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            strLocalizedID = info.GetString("LocalizedID");
            iEventID = info.GetInt32("EventID");
        }

        #endregion

        #region Methods

        /// <summary>
        /// The event log ID of the error.
        /// </summary>
        public int GetMessageEventLogID()
        {
            return iEventID;
        }

        /// <summary>
        /// Adds the localized ID and the event ID to the serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The target of the data.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("LocalizedID", strLocalizedID);
            info.AddValue("EventID", iEventID);
        }

        #endregion
    }
}
