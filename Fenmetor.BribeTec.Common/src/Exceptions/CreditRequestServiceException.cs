/*
 * Declares a distinct Exception subclass so callers can catch it on its own. Each constructor
 * forwards its arguments unchanged to the base class.
 */
using System;

namespace Fenmetor.BribeTec.Common.Exceptions
{
    public class CreditRequestServiceException : Exception
    {
        public CreditRequestServiceException()
        {
        }

        public CreditRequestServiceException(string message)
            : base(message)
        {
        }

        public CreditRequestServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
