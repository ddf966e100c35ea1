/*
 * A thin adapter from ISettingsService onto Xamarin.Essentials Preferences, the platform key/value
 * store. Each AddOrUpdateValue, GetValue and Remove overload passes its arguments through
 * unchanged, so storage, type handling and behaviour on a missing key are those of Preferences.
 * Overloads without a filename use the default preference set, and those with one use the named
 * shared set. A value written to one set is not visible when read from another. The GetValue
 * overload is chosen by the type of defaultValue, so a key should be read back with the type it
 * was stored as.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Essentials;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    [ExcludeFromCodeCoverage]
    public class SettingsService : ISettingsService
    {
        /// <inheritdoc />
        public void AddOrUpdateValue(string key, bool defaultValue)
        {
            // Despite the parameter name, defaultValue is the value stored, and it replaces any
            // existing value under key.
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, double defaultValue)
        {
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, int defaultValue)
        {
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, float defaultValue)
        {
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, long defaultValue)
        {
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, string defaultValue)
        {
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, DateTime defaultValue)
        {
            // Goes through Preferences' own DateTime overload; UserActivityTrackerBase stores its
            // UTC session expiry this way.
            Preferences.Set(key, defaultValue);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, bool defaultValue, string filename)
        {
            // filename names the shared preference set; calls that pass different names keep
            // separate values for the same key.
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, double defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, int defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, float defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, long defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, string defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void AddOrUpdateValue(string key, DateTime defaultValue, string filename)
        {
            Preferences.Set(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Removes every key in the default set only; named sets written through the filename
            // overloads are left as they are.
            Preferences.Clear();
        }

        /// <inheritdoc />
        public void Clear(string filename)
        {
            // Clears only the set with this name, leaving the default set and any other named sets
            // intact.
            Preferences.Clear(filename);
        }

        /// <inheritdoc />
        public bool GetValue(string key, bool defaultValue)
        {
            // Returns defaultValue when key is absent from the default set, and writes nothing on
            // a miss.
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public double GetValue(string key, double defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public int GetValue(string key, int defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public float GetValue(string key, float defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public long GetValue(string key, long defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public string GetValue(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public DateTime GetValue(string key, DateTime defaultValue)
        {
            // UserActivityTrackerBase reads its expiry with DateTime.MinValue as the default, so a
            // missing key gives a remaining time of zero there.
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc />
        public bool GetValue(string key, bool defaultValue, string filename)
        {
            // Looks only in the named set; a key saved without a filename is not found here and
            // yields defaultValue.
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public double GetValue(string key, double defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public int GetValue(string key, int defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public float GetValue(string key, float defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public long GetValue(string key, long defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public string GetValue(string key, string defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public DateTime GetValue(string key, DateTime defaultValue, string filename)
        {
            return Preferences.Get(key, defaultValue, filename);
        }

        /// <inheritdoc />
        public void Remove(string key)
        {
            // Affects only the default set; keys saved under a named set need the overload that
            // takes a filename.
            Preferences.Remove(key);
        }

        /// <inheritdoc />
        public void Remove(string key, string filename)
        {
            Preferences.Remove(key, filename);
        }
    }
}
