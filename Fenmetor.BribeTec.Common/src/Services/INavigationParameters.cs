/*
 * A bag of named navigation values that can be enumerated as key-value pairs, with separate Add
 * and Update calls and typed GetValue and TryGetValue lookups. It also carries the source type and
 * the navigation mode.
 */
using Fenmetor.BribeTec.Common.Navigation;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }
        int Count { get; }        
        IEnumerable<string> Keys { get; }
        void Add(string key, object value);        
        void Update(string key, object value);        
        bool ContainsKey(string key);        
        T GetValue<T>(string key);      
        bool TryGetValue<T>(string key, out T value);        
        Type SourceType { get; set; }        
        NavigationMode NavigationMode { get; set; }
    }
}
