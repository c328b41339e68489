using LANDETRO.FM.ML.WSAPI.FMDataContract;

namespace LANDETRO.DorneNix.WebServiceWrapper.Models
{
    /// <summary>
    /// Success and Error stay in sync through their setters. Setting Success to false leaves Error
    /// unchanged.
    /// </summary>
    public class Result
    {
        bool _success;
        ErrorCode _error;

        public bool Success { 
            get
            {
                return _success;
            }
            set
            {
                // Setting Error also sets _success to true, so the assignment that follows only
                // repeats it.
                if (value)
                    Error = ErrorCode.Success;
                _success = value;
            }
        }
        public ErrorCode Error { 
            get
            {
                return _error;
            }

            set
            {
                _error = value;
                _success = (value == ErrorCode.Success) ? true : false;
            }
        }
        /// <summary>
        /// Gives the enum name. For a value with no name, it gives the number as text.
        /// </summary>
        public string ErrorString
        {
            get
            {
                return _error.ToString();
            }
        }
    }
    public class FaxResult : Result
    {
        public FaxJobID[] FaxJobIds { get; set; }
    }
}
