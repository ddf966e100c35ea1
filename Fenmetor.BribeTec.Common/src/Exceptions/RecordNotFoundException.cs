using System;

namespace Fenmetor.BribeTec.Common.Exceptions
{
    /// <summary>
    /// Raised when a record looked up in the local store does not exist.
    /// </summary>
    public class RecordNotFoundException : Exception
    {
        public RecordNotFoundException(string message) : base(message)
        {
        }
    }
}
