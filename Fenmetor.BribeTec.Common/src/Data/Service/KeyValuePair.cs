/*
 * Same shape as KeyValueData: a mutable string key and value with no attributes.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
