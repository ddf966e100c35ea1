/*
 * An exception type for client failures that can carry a plain message, a message with a status
 * code built into its text, or a wrapped inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ProtonClientException : Exception
    {
        public ProtonClientException(string message) : base(message)
        { }

        /// <summary>
        /// The status code is not kept as a field, only in the text: "timeout" with "504" gives
        /// "Service Exception: timeout (504)".
        /// </summary>
        public ProtonClientException(string message, string statusCode) : base($"Service Exception: {message} ({statusCode})")
        { }

        public ProtonClientException(string message, Exception innerException) : base(message, innerException)
        { }

        protected ProtonClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
