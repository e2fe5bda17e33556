/*
 * Exception subclass whose only constructor hands its message to the base Exception.
 */
using System;

namespace QQGameMsg
{
    public class CrypterException : Exception
    {
        public CrypterException(string message)
            : base(message)
        {
        }
    }
}
