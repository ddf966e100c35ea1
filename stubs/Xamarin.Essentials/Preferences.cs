// Stand-in for Xamarin.Essentials' Preferences (its netstandard build only throws), written from
// the caller SettingsService.cs: typed Get/Set, Remove and Clear, for the default store and for a
// named one. The values are kept in preferences.json in the stand-in's data folder (see
// FileSystem.cs), one object per store; a DateTime is kept with its Kind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string DefaultStore = "";
        private static readonly object Gate = new object();
        private static Dictionary<string, Dictionary<string, string>> _stores;

        public static void Set(string key, string value) => Set(key, value, DefaultStore);
        public static void Set(string key, bool value) => Set(key, value, DefaultStore);
        public static void Set(string key, int value) => Set(key, value, DefaultStore);
        public static void Set(string key, long value) => Set(key, value, DefaultStore);
        public static void Set(string key, float value) => Set(key, value, DefaultStore);
        public static void Set(string key, double value) => Set(key, value, DefaultStore);
        public static void Set(string key, DateTime value) => Set(key, value, DefaultStore);

        public static void Set(string key, string value, string sharedName) => Write(sharedName, key, value);
        public static void Set(string key, bool value, string sharedName) => Write(sharedName, key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, int value, string sharedName) => Write(sharedName, key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value, string sharedName) => Write(sharedName, key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, float value, string sharedName) => Write(sharedName, key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, double value, string sharedName) => Write(sharedName, key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value, string sharedName) => Write(sharedName, key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, DefaultStore);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, DefaultStore);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, DefaultStore);
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, DefaultStore);
        public static float Get(string key, float defaultValue) => Get(key, defaultValue, DefaultStore);
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, DefaultStore);
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, DefaultStore);

        public static string Get(string key, string defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => s);
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(sharedName, key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
        public static float Get(string key, float defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => float.Parse(s, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(sharedName, key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

        public static void Remove(string key) => Remove(key, DefaultStore);

        public static void Remove(string key, string sharedName) => Change(sharedName, store => store.Remove(key));

        public static void Clear() => Clear(DefaultStore);

        public static void Clear(string sharedName) => Change(sharedName, store => store.Clear());

        /// <summary>A null string removes the key, as there is nothing to keep.</summary>
        internal static void Write(string sharedName, string key, string value) =>
            Change(sharedName, store => { if (value == null) store.Remove(key); else store[key] = value; });

        /// <summary>The stored value, or defaultValue when the key is absent or holds another type.</summary>
        internal static T Read<T>(string sharedName, string key, T defaultValue, Func<string, T> parse)
        {
            string text;
            lock (Gate)
            {
                if (!Stores().TryGetValue(sharedName ?? DefaultStore, out var store) || !store.TryGetValue(key, out text))
                {
                    return defaultValue;
                }
            }
            try
            {
                return parse(text);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return defaultValue;
            }
        }

        private static void Change(string sharedName, Action<Dictionary<string, string>> change)
        {
            lock (Gate)
            {
                var stores = Stores();
                if (!stores.TryGetValue(sharedName ?? DefaultStore, out var store))
                {
                    stores[sharedName ?? DefaultStore] = store = new Dictionary<string, string>();
                }
                change(store);
                File.WriteAllText(FilePath(), JsonSerializer.Serialize(stores, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private static Dictionary<string, Dictionary<string, string>> Stores()
        {
            if (_stores == null)
            {
                var path = FilePath();
                _stores = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                    : new Dictionary<string, Dictionary<string, string>>();
            }
            return _stores;
        }

        /// <summary>
        /// Here a single preferences.json holds every store, whereas Xamarin.Essentials keeps
        /// preferences in the platform's own storage, such as SharedPreferences on Android and
        /// NSUserDefaults on iOS, not in a file of its own.
        /// </summary>
        private static string FilePath() => Path.Combine(FileSystem.Folder(), "preferences.json");
    }
}
