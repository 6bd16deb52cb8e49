/*
 * An exception that carries a numeric error code, set once by the constructor, alongside its
 * message.
 */
using System;

namespace ZensaLor.Classes
{
    public class WSOperationException : Exception
    {
        public int CSErrorCode { get; private set; } = -1;
        
        public WSOperationException(string msg, int cserror_code) : base(msg)
        {
            CSErrorCode = cserror_code;
        }
    }
}
