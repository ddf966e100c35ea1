/*
 * Collects string settings into one dictionary and wraps it in a Configuration.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services.Configuration
{
    public class ConfigurationBuilder : IConfigurationBuilder
    {
        private readonly Dictionary<string, string> _configurations;

        public ConfigurationBuilder()
        {
            _configurations = new Dictionary<string, string>();
        }

        public void Add(string key, string value)
        {
            // Indexer assignment lets a repeated key replace the earlier value, so the last Add
            // wins.
            _configurations[key] = value;
        }

        public void Add(Dictionary<string, string> configurations)
        {
            foreach (var configuration in configurations)
            {
                Add(configuration.Key, configuration.Value);
            }
        }

        public IConfiguration Build()
        {
            // The builder's own dictionary is passed in, not a copy, so values added after Build
            // also show up in the built configuration.
            return new Configuration(_configurations);
        }
    }
}
