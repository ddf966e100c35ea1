/*
 * Exception for a lookup of a configuration key that has no entry. It keeps the key in InvalidKey
 * so callers can report it.
 */
using System;

namespace Fenmetor.BribeTec.Common.Services.Configuration
{
    public class InvalidConfigurationKeyException : Exception
    {
        /// <summary>
        /// The one-argument form builds the message from the key; for example, key "ApiUrl" gives
        /// "There is no configuration for key: 'ApiUrl'."
        /// </summary>
        public InvalidConfigurationKeyException(string key) : this(key, $"There is no configuration for key: '{key}'.")
        {

        }

        public InvalidConfigurationKeyException(string key, string message) : base(message)
        {
            InvalidKey = key;
        }

        public InvalidConfigurationKeyException(string key, string message, Exception innerException) : base(message, innerException)
        {
            InvalidKey = key;
        }

        public string InvalidKey { get; set; }
    }
}
