/*
 * Adds its own Exception subclass that catch blocks can single out. The constructors hand the
 * message and inner exception straight to the base class.
 */
using System;

namespace Fenmetor.BribeTec.Common.Services
{
    public class FileSizeExceedsMaximumException : Exception
    {
        public FileSizeExceedsMaximumException()
        {
        }

        public FileSizeExceedsMaximumException(string message)
            : base(message)
        {
        }

        public FileSizeExceedsMaximumException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
