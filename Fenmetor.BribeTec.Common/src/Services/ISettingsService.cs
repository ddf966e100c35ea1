/*
 * A typed key-value settings store for bool, double, int, float, long, string and DateTime values.
 * Each type has an AddOrUpdateValue and a GetValue overload, and each of these has a twin that
 * also takes a filename; Remove and Clear are paired the same way.
 */
using System;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface ISettingsService
    {
        /// <summary>
        /// The overload is chosen by the static type of the value: 5 binds to int, 5L to long, 5f
        /// to float, 5.0 to double, and null to string.
        /// </summary>
        void AddOrUpdateValue(string key, bool defaultValue);
        void AddOrUpdateValue(string key, double defaultValue);
        void AddOrUpdateValue(string key, int defaultValue);
        void AddOrUpdateValue(string key, float defaultValue);
        void AddOrUpdateValue(string key, long defaultValue);
        void AddOrUpdateValue(string key, string defaultValue);
        void AddOrUpdateValue(string key, DateTime defaultValue);

        void AddOrUpdateValue(string key, bool defaultValue, string filename);
        void AddOrUpdateValue(string key, double defaultValue, string filename);
        void AddOrUpdateValue(string key, int defaultValue, string filename);
        void AddOrUpdateValue(string key, float defaultValue, string filename);
        void AddOrUpdateValue(string key, long defaultValue, string filename);
        void AddOrUpdateValue(string key, string defaultValue, string filename);
        void AddOrUpdateValue(string key, DateTime defaultValue, string filename);
       
        /// <summary>
        /// The defaultValue argument sets the return type, so GetValue(key, 0) yields an int while
        /// GetValue(key, 0.0) yields a double.
        /// </summary>
        bool GetValue(string key, bool defaultValue);
        double GetValue(string key, double defaultValue);
        int GetValue(string key, int defaultValue);
        float GetValue(string key, float defaultValue);
        long GetValue(string key, long defaultValue);
        string GetValue(string key, string defaultValue);
        DateTime GetValue(string key, DateTime defaultValue);

        bool GetValue(string key, bool defaultValue, string filename);
        double GetValue(string key, double defaultValue, string filename);
        int GetValue(string key, int defaultValue, string filename);
        float GetValue(string key, float defaultValue, string filename);
        long GetValue(string key, long defaultValue, string filename);
        string GetValue(string key, string defaultValue, string filename);
        DateTime GetValue(string key, DateTime defaultValue, string filename);

        void Remove(string key);
        void Remove(string key, string filename);
        void Clear();
        /// <summary>
        /// Here the single string is a filename, whereas the single string passed to Remove is a
        /// key.
        /// </summary>
        void Clear(string filename);
    }
}
