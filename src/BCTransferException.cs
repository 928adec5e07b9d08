/*
 * Defines the program's exception types: parameterless ones whose message is the resource string
 * of the same name, and BcTransferException, which adds a numeric code that the console path
 * raises for argument, CSV and image errors.
 */
using System;
using BCTP.Properties;

namespace BCTP
{
    /// <summary>
    /// Each ERR type has one constructor with no arguments, so its message comes only from the
    /// resources and cannot carry details such as a path.
    /// </summary>
    public class ERRInvalidCSV: Exception
    {
        public ERRInvalidCSV() : base(Resources.ERRInvalidCSV)  {}
    }

    public class ERRNotConnected: Exception
    {
        public ERRNotConnected() : base(Resources.ERRNotConnected)  {}
    }
    
    public class ERRiPhoneFileAccess : Exception
    {
        public ERRiPhoneFileAccess() : base(Resources.ERRiPhoneFileAccess)  {}
    }

    public class ERRWindowsFileAccess : Exception
    {
        public ERRWindowsFileAccess() : base(Resources.ERRWindowsFileAccess)  {}
    }

    public class ERRBCImageNotFound : Exception
    {
        public ERRBCImageNotFound() : base(Resources.ERRBCImageNotFound)  {}
    }
 
    public class ERRDataInvalid : Exception
    {
        public ERRDataInvalid() : base(Resources.ERRDataInvalid)  {}
    }
    
    public class ERRNoValidData : Exception
    {
        public ERRNoValidData() : base(Resources.ERRNoValidData)  {}
    }

    public class ERRNotInstalliTunes : Exception
    {
        public ERRNotInstalliTunes() : base(Resources.ERRNotInstalliTunes)  {}
    }
}

namespace BCTP.common
{
    /// <summary>
    /// The code is fixed at construction and is read-only afterwards; the second constructor also
    /// keeps the underlying exception as InnerException.
    /// </summary>
    class BcTransferException : Exception
    {
        private int errorCode;

        public int ErrorCode
        {
            get { return errorCode; }
        }

        public BcTransferException(int errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        public BcTransferException(int errorCode, string message, Exception inner)
            : base(message, inner)
        {
            this.errorCode = errorCode;
        }
    }
}
