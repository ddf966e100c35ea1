/*
 * Collects string key-value pairs, one at a time or from a dictionary, then builds an
 * IConfiguration from them.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services.Configuration
{
    public interface IConfigurationBuilder
    {
        void Add(string key, string value);

        void Add(Dictionary<string, string> configurations);

        IConfiguration Build();
    }
}
