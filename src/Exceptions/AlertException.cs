/*
 * Exception type with no members of its own beyond the three usual message and inner-exception
 * constructors.
 */
using System;

namespace ALTALIX.Exceptions
{
    public class AlertException : Exception
    {
        public AlertException()
        {
        }

        public AlertException(string message)
            : base(message)
        {
        }

        public AlertException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
