/*
 * Exception for a dropped server connection that keeps a public copy of its message in s, set by
 * either constructor.
 */
using System;

namespace ALTEVEX.Exceptions
{
    public class DropConnectionException : Exception
    {
        public const string EXCEPTION_MESSAGE = "The server has dropped the connection for whatever reason";
        public string s;

        public DropConnectionException()
            : base(EXCEPTION_MESSAGE)
        {
            this.s = EXCEPTION_MESSAGE;
        }

        public DropConnectionException(string message, Exception innerException)
            : base(message,innerException)
        {
            // A null message throws here, because ToString() is called on it.
            this.s = message.ToString();
        }
    }
}
