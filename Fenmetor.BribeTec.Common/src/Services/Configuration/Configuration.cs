/*
 * Read-only lookup of string settings by key that fails loudly on a missing key.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services.Configuration
{
    public class Configuration : IConfiguration
    {
        private readonly Dictionary<string, string> _configurations;

        public Configuration(Dictionary<string, string> configurations)
        {
            // A null dictionary gives an empty configuration, so every lookup throws.
            _configurations = configurations ?? new Dictionary<string, string>();
        }

        public string GetString(string key)
        {
            // A missing key throws InvalidConfigurationKeyException carrying that key instead of
            // returning null.
            if (!_configurations.ContainsKey(key))
            {
                throw new InvalidConfigurationKeyException(key);
            }

            return _configurations[key];
        }
    }
}
