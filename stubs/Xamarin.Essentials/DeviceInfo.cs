// Stand-in for Xamarin.Essentials' DeviceInfo, DevicePlatform and DeviceIdiom (its netstandard
// build only throws), written from the caller DeviceInfoReader.cs, which reads Platform, Idiom and
// VersionString and maps Platform and Idiom by their ToString() names ("iOS", "Android", "UWP";
// "Phone", "Tablet", "Desktop", "TV"; any other name is "Other" to it). Platform and Idiom are
// settable so that a host can say what it plays; VersionString is this machine's OS version.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>Unknown unless a host sets it: this machine is none of the phone platforms.</summary>
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Unknown;

        /// <summary>Tablet unless a host sets it.</summary>
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Tablet;

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public override string ToString() => _name ?? "Unknown";
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name) => _name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public static DeviceIdiom TV { get; } = new DeviceIdiom("TV");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public override string ToString() => _name ?? "Unknown";
    }
}
