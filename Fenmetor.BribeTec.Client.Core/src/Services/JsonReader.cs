/*
 * Reads an embedded resource from the given assembly as text. It returns an empty string when the
 * resource is missing or reading fails, and sends any exception to telemetry.
 */
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.IO;
using System.Reflection;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class JsonReader : IJsonReader
    {
        public string RetrieveJsonFromResources(string resourceName, Assembly assembly)
        {
            string jsonFile = string.Empty;

            try
            {
                var stream = assembly.GetManifestResourceStream(resourceName);
                // GetManifestResourceStream returns null for a resource name the assembly does not
                // contain.
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        jsonFile = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }

            return jsonFile;
        }
    }
}
