/*
 * Returns a JSON string read from a named resource in the given assembly.
 */
using System.Reflection;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IJsonReader
    {
        string RetrieveJsonFromResources(string resourceName, Assembly assembly);
    }
}
