/*
 * Exception type for a failed page navigation, carrying a message and optionally the exception
 * that caused it.
 */
using System;

namespace Fenmetor.BribeTec.Client.Services.Navigation
{
    public class InvalidPageNavigationException : Exception
    {
        public InvalidPageNavigationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes the cause to the base class, where it becomes InnerException and keeps its stack
        /// trace.
        /// </summary>
        public InvalidPageNavigationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
