/*
 * Marks a property with a key type name and a field name, both passed in through the constructor
 * as plain strings.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute
    {
        public ReferenceAttribute(string keyType,string field)
        {
            KeyType = keyType;
            Field = field;
        }

        public string KeyType { get; set; }

        public string Field { get; set; }
    }
}
