// Stand-in for the Plugin.LatestVersion package (not served here): the app store. Opening the
// app's store page is recorded and printed, as there is no store on this machine.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.LatestVersion.Abstractions;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreStandIn();

        /// <summary>Store pages opened so far, one entry per call.</summary>
        public static List<string> OpenedStorePages { get; } = new List<string>();

        private class StoreStandIn : ILatestVersion
        {
            public Task OpenAppInStore()
            {
                var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
                OpenedStorePages.Add(app);
                Console.WriteLine($"open: app store page of {app}");
                return Task.CompletedTask;
            }
        }
    }
}
