/*
 * Returns a configuration string value for a given key.
 */
namespace Fenmetor.BribeTec.Common.Services.Configuration
{
    public interface IConfiguration
    {
        string GetString(string key);
    }
}
