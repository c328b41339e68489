using System;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>Specialization of DirectoryException when we fial a connection with the WCF Service</summary>
    [Serializable]
    public class WCFException : LANDETRO.Common.LocalizedException
    {
        /// <summary>
        /// Localized IDs read this prefix, a dot and the error name, e.g. WCFError.Unknown gives
        /// "ERROR.WCF.Unknown".
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                return "ERROR.WCF";
            }
        }

        #region Constructor(s)
        public WCFException()
            : base(WCFError.Unknown.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + WCFError.Unknown.ToString();
            // 6101 is also the event ID for every string-based constructor.
            iEventID = 6101;
        }

        public WCFException(WCFError error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            // The event ID is the numeric value of the WCFError member.
            iEventID = (int)error;
        }

        public WCFException(string error)
            : base(error.ToString())
        {
            // The text is appended to the prefix unchanged. error must not be null, because the
            // base call runs error.ToString().
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = 6101;
        }

        public WCFException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = 6101;
        }

        public WCFException(WCFError error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>Deserialization constructor</summary>
        /// <param name="info">Name & Value pair info of original object</param>
        /// <param name="context">Context surroudings of original object</param>
        public WCFException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
