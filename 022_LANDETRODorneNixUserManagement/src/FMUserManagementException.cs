using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// Serializable, together with the info/context constructor, lets the exception be carried in a
    /// FaultContract.
    /// </summary>
    [ComVisible(false)]
    [Serializable]
    public class FMUserManagementException : Exception
    {
        /// <summary>
        /// These constants are standard COM HRESULT codes: E_UNEXPECTED, E_FAIL and E_INVALIDARG.
        /// </summary>
        public const uint INIT_FAILED = 0x8000FFFF;
        public const uint FAIL = 0x80004005;
        public const uint INVALIDARG = 0x80070057;
        public const uint OBJECT_NOTFOUND = 0x80040169;

        public FMUserManagementException(string msg, uint HResult) : base(msg) 
        { 
            // HRESULT values above int.MaxValue wrap to negative ints. For example, 0x80004005
            // becomes -2147467259. The unchecked cast avoids an overflow error.
            base.HResult = unchecked((int)HResult);
        }

        public FMUserManagementException(SerializationInfo info, StreamingContext context) : base(info, context) { }        
    }
}
