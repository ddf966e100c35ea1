/*
 * Checks the translator on its own, using a settings object set to French. A known key gives the
 * bundled resource text, an unknown key comes back unchanged, and a null key becomes an empty
 * string. The settings object counts reads of the LanguageSettings key, and the test expects
 * exactly three reads across construction and the three Translate calls.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Resources.Services;
using Fenmetor.BribeTec.Common.Services;
using Xunit;

namespace FenmetorBribeTec.Tests.Resources
{
    /// <summary>
    /// The translator is built by hand with only a settings dependency, so these tests need no
    /// Forms platform or app host.
    /// </summary>
    public class TranslatorTests
    {
        [Fact]
        public void TranslatorReadsTheBundledTextAndFallsBackToTheKey()
        {
            // Every string read returns "fr", whatever key is asked for.
            var settings = new LanguageSettings { Language = "fr" };
            var translator = new Translator(settings);

            // The expected text is the generated resource property rather than a literal, so the
            // test does not depend on the wording.
            Assert.Equal(AppResources.Ok, translator.Translate("Ok"));
            // A key with no resource entry is returned unchanged.
            Assert.Equal("NoSuchKey", translator.Translate("NoSuchKey"));
            // A null key gives an empty string rather than null.
            Assert.Equal(string.Empty, translator.Translate(null));
            // Only reads of the LanguageSettings key are counted; reads of other keys leave Reads
            // unchanged.
            Assert.Equal(3, settings.Reads);
        }

        /// <summary>Answers only the language setting the translator reads.</summary>
        private class LanguageSettings : ISettingsService
        {
            /// <summary>
            /// Returned for every string read; when null, the caller's default is returned instead.
            /// </summary>
            public string Language;
            public int Reads;

            public string GetValue(string key, string defaultValue)
            {
                // Adds one only for the LanguageSettings key, so the count reflects reads of the
                // language alone.
                Reads += key == "LanguageSettings" ? 1 : 0;
                return Language ?? defaultValue;
            }

            /// <summary>
            /// Every write throws, so any attempt by the translator to store a setting fails the
            /// test.
            /// </summary>
            public void AddOrUpdateValue(string key, bool defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, double defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, int defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, float defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, long defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, string defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, DateTime defaultValue) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, bool defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, double defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, int defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, float defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, long defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, string defaultValue, string filename) => throw new NotSupportedException();
            public void AddOrUpdateValue(string key, DateTime defaultValue, string filename) => throw new NotSupportedException();
            /// <summary>
            /// Reads of every other type return the caller's default unchanged.
            /// </summary>
            public bool GetValue(string key, bool defaultValue) => defaultValue;
            public double GetValue(string key, double defaultValue) => defaultValue;
            public int GetValue(string key, int defaultValue) => defaultValue;
            public float GetValue(string key, float defaultValue) => defaultValue;
            public long GetValue(string key, long defaultValue) => defaultValue;
            public DateTime GetValue(string key, DateTime defaultValue) => defaultValue;
            public bool GetValue(string key, bool defaultValue, string filename) => defaultValue;
            public double GetValue(string key, double defaultValue, string filename) => defaultValue;
            public int GetValue(string key, int defaultValue, string filename) => defaultValue;
            public float GetValue(string key, float defaultValue, string filename) => defaultValue;
            public long GetValue(string key, long defaultValue, string filename) => defaultValue;
            public string GetValue(string key, string defaultValue, string filename) => defaultValue;
            public DateTime GetValue(string key, DateTime defaultValue, string filename) => defaultValue;
            /// <summary>
            /// Removing or clearing settings also throws.
            /// </summary>
            public void Remove(string key) => throw new NotSupportedException();
            public void Remove(string key, string filename) => throw new NotSupportedException();
            public void Clear() => throw new NotSupportedException();
            public void Clear(string filename) => throw new NotSupportedException();
        }
    }
}
