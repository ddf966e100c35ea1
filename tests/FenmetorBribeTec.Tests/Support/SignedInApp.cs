using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Host;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// The real App on the host stand-in against the in-process server, signed in as the server's
    /// default user (jane.doe@corp.example) and showing the main menu. Tests that use it share the
    /// static Xamarin.Forms state, so they go in [Collection("Forms")].
    /// </summary>
    public sealed class SignedInApp : IAsyncDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        private SignedInApp(StubBackend backend, HostRunner host)
        {
            Backend = backend;
            Host = host;
        }

        public StubBackend Backend { get; }

        public HostRunner Host { get; }

        /// <summary>The app's Manager (the IApiService every view model talks to).</summary>
        public IApiService Manager => AppContainer.Container.ResolveKeyed<IApiService>("Manager");

        /// <summary>Starts the server and the app, signs in (as signInAs, else the server's default user) and waits for the main menu.</summary>
        public static async Task<SignedInApp> StartAsync(string signInAs = null)
        {
            var backend = await StubBackend.StartAsync();
            var host = HostRunner.Start(new HostOptions { BaseUrl = backend.BaseUrl, SignInAs = signInAs, Echo = false });
            var app = new SignedInApp(backend, host);
            if (!host.WaitForMainMenu(Wait))
            {
                await app.DisposeAsync();
                throw new TimeoutException("No main menu after sign-in:\n" + string.Join("\n", host.Lines));
            }

            return app;
        }

        /// <summary>
        /// Waits until the page on top has a view model of type T and the screen has settled (a user
        /// acts then: the app drops a navigation asked for while another one runs); that view model.
        /// </summary>
        public T WaitFor<T>() where T : class
        {
            Host.Pump(() => Host.CurrentViewModel is T, Wait);
            Host.Pump(() => Host.MainThread.IdleFor >= TimeSpan.FromMilliseconds(250), Wait);
            return Host.CurrentViewModel as T ?? throw new TimeoutException($"{typeof(T).Name} did not come up; on top: {Host.CurrentViewModel?.GetType().Name}\n{string.Join("\n", Host.Lines)}");
        }

        /// <summary>"METHOD /path status" of each request the server answered from the index on (sign-in calls included).</summary>
        public List<string> Requests(int from = 0) =>
            Backend.Journal().Skip(from).Select(entry => $"{entry.Method} {entry.Path} {entry.Status}").ToList();

        /// <summary>Lets the app run until the condition (checked on its main thread) holds; whether it did.</summary>
        public bool Until(Func<bool> condition) => Host.Pump(condition, Wait);

        public async ValueTask DisposeAsync()
        {
            Host.Dispose();
            await Backend.DisposeAsync();
        }
    }
}
