// Stand-in for Xamarin.Essentials' Launcher (its netstandard build only throws), written from the
// caller DeviceHelper.cs, which opens a link with OpenAsync(string). There is no system browser
// here: the address is recorded in Opened and printed as "open: <uri>".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Every address asked to be opened, in order.</summary>
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            lock (Opened)
            {
                Opened.Add(uri);
            }
            Console.WriteLine($"open: {uri}");
            return Task.CompletedTask;
        }
    }
}
