// Stand-in for the Plugin.DownloadManager package (not served here). The app only registers the
// current instance in its container; no member of it is called.
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public interface IDownloadManager
    {
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManagerStandIn();

        private class DownloadManagerStandIn : IDownloadManager
        {
        }
    }
}
