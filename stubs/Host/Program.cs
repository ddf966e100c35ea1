// Host stand-in (the missing phone head): the program's start. Starts the app against the server
// of its settings (or --server), prints what it shows, and runs until the app closes itself or the
// process is stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Fenmetor.BribeTec.Client.AppStart;
using Fenmetor.BribeTec.Common.Services;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Host
{
    public static class Program
    {
        private const string Usage = "usage: Fenmetor.BribeTec.Host [--server http://127.0.0.1:PORT] [--data FOLDER] [--device Computer|Phone|none] [--user UPN] [--file PATH]... [--trace]";

        public static int Main(string[] args)
        {
            var options = new HostOptions();
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--server": options.BaseUrl = value; i++; break;
                    case "--data": options.DataFolder = value; i++; break;
                    case "--device": options.DeviceChoice = value == "none" ? (DeviceType?)null : Enum.Parse<DeviceType>(value, true); i++; break;
                    case "--user": options.SignInAs = value; i++; break;
                    case "--file": options.Files.Enqueue(Path.GetFullPath(value)); i++; break; // the file picker's answers, in order
                    case "--trace": Trace.Listeners.Add(new ConsoleTraceListener()); break; // telemetry and errors the app reports
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }

            // Like a device, the program keeps its data between runs (in the Xamarin.Essentials stand-in's folder).
            options.DataFolder ??= Path.GetDirectoryName(Xamarin.Essentials.FileSystem.CacheDirectory);
            WaitForServer(options.BaseUrl ?? SettingsBaseUrl());
            using (var host = HostRunner.Start(options))
            {
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    host.Close("stopped (Ctrl+C)");
                };

                new Thread(() =>
                {
                    if (host.WaitForMainMenu(TimeSpan.FromMinutes(10)))
                    {
                        host.Print($"menu: {host.DescribeMenu()}");
                        host.Pump(() => host.Menu?.Profile != null, TimeSpan.FromSeconds(30));
                        host.Print($"signed in: {host.Invoke(() => host.Menu?.Profile?.Name)}");
                    }
                }) { IsBackground = true }.Start();

                host.Closed.Wait();
            }

            return 0;
        }

        private static string SettingsBaseUrl()
        {
            using (var stream = typeof(AppSetup).Assembly.GetManifestResourceStream(AppSetup.SettingsResourceName))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())["api.base_url"];
            }
        }

        /// <summary>Starting both at once: the app is started once the server takes connections.</summary>
        private static void WaitForServer(string baseUrl)
        {
            var uri = new Uri(baseUrl);
            for (var attempt = 0; attempt < 120; attempt++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(uri.Host, uri.Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (attempt == 0)
                    {
                        Console.WriteLine($"waiting for the server at {baseUrl}");
                    }

                    Thread.Sleep(500);
                }
            }
        }
    }
}
