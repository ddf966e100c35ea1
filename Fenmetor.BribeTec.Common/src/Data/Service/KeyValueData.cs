/*
 * Plain string key and value with no JSON or SQLite attributes.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class KeyValueData
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
