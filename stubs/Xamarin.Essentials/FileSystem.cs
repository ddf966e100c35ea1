// Stand-in for Xamarin.Essentials' FileSystem (its netstandard build only throws), written from
// the caller PreviousInvoicesDetailsView.PdfPrintPreview.xaml.cs, which reads CacheDirectory. The stand-in's data
// live in the folder named by the environment variable XAMARIN_ESSENTIALS_DATA, else in a folder
// named after the running program under the user's local application data.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>A real folder for cached files, created on first use.</summary>
        public static string CacheDirectory => Folder("cache");

        internal static string Folder(string name = null)
        {
            var root = Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_DATA");
            if (string.IsNullOrEmpty(root))
            {
                var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                root = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, Assembly.GetEntryAssembly()?.GetName().Name ?? "app");
            }
            var folder = name == null ? root : Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
