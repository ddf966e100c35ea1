using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Host;
using Xamarin.Forms;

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

        /// <summary>
        /// Starts the server and the app (with settings laid over the app's settings file, if any),
        /// signs in (as signInAs, else the server's default user) and waits for the main menu.
        /// </summary>
        public static async Task<SignedInApp> StartAsync(string signInAs = null, IDictionary<string, string> settings = null)
        {
            var backend = await StubBackend.StartAsync();
            var options = new HostOptions { BaseUrl = backend.BaseUrl, SignInAs = signInAs, Echo = false };
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                options.Settings[setting.Key] = setting.Value;
            }

            var host = HostRunner.Start(options);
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

        /// <summary>
        /// The flyout's category, then the items titled, one level each (a parent item opens its
        /// children's page); the view model of the page the last one opens.
        /// </summary>
        public T Open<T>(string category, params string[] titles) where T : class
        {
            WaitFor<HomePageViewModel>();
            Host.Invoke(() => Host.Menu.ChangeCategoryCommand.Execute(category));
            object page = WaitFor<CategoryViewModel>();
            foreach (var title in titles)
            {
                if (page is CategoryViewModel list)
                {
                    Until(() => list.Items.Any(item => item.Title == title));
                    Host.Invoke(() => list.SelectedItem = list.Items.Single(item => item.Title == title));
                }
                else if (page is NavigationItemViewModel parent)
                {
                    Until(() => parent.Children.Any(item => item.Title == title));
                    Host.Invoke(() => parent.SelectedItem = parent.Children.Single(item => item.Title == title));
                }

                var left = page;
                Host.Pump(() => Host.CurrentViewModel != left, Wait);
                page = Host.CurrentViewModel;
            }

            return WaitFor<T>();
        }

        /// <summary>In the customer picker on top: searches the company's first word, chooses it and continues.</summary>
        public void ChooseCompany(string name)
        {
            var picker = WaitFor<CustomerPickerViewModel>();
            var text = name.Split(' ')[0];
            Until(() => !picker.IsBusy && picker.SearchResult.Any()); // the first page of the centre's companies
            Host.Invoke(() =>
            {
                picker.Filter = text;
                ((ICommand)picker.SearchCommand).Execute(text);
            });
            AccountSearchResult Found() => picker.SearchResult.Select(group => group.Item).OfType<AccountSearchResult>().FirstOrDefault(account => account.AccountName == name);
            if (!Until(() => !picker.IsBusy && picker.SearchResult.All(group => group.Name.Contains(text, StringComparison.OrdinalIgnoreCase)) && Found() != null))
            {
                throw new TimeoutException($"{name} not found in the customer picker");
            }

            Host.Invoke(() => picker.ItemSelectedCommand.Execute(Found()));
            if (!Until(() => picker.ContinueCommand.CanExecute(null)))
            {
                throw new TimeoutException($"{name} chosen, but Continue stays disabled");
            }

            Host.Invoke(() => picker.ContinueCommand.Execute(null));
            Host.Pump(() => Host.CurrentViewModel != picker, Wait);
        }

        /// <summary>In the centre picker on top: searches the name, chooses the centre and continues.</summary>
        public void ChooseCentre(string name)
        {
            var picker = WaitFor<CentrePickerViewModel>();
            Until(() => !picker.IsBusy); // the recent centres
            Host.Invoke(() =>
            {
                picker.Filter = name;
                ((ICommand)picker.SearchCommand).Execute(name);
            });
            if (!Until(() => !picker.IsBusy && picker.GroupedAndFilteredCentres.Any(location => location.Name == name)))
            {
                throw new TimeoutException($"{name} not found in the centre picker");
            }

            Host.Invoke(() => picker.ItemSelectedCommand.Execute(picker.GroupedAndFilteredCentres.Single(location => location.Name == name)));
            Until(() => ((ICommand)picker.ContinueCommand).CanExecute(null));
            Host.Invoke(() => ((ICommand)picker.ContinueCommand).Execute(null));
            Host.Pump(() => Host.CurrentViewModel != picker, Wait);
        }

        /// <summary>
        /// The user names a file (written with the content given) and taps "Add file" on the
        /// file field of the page on top (the index-th one, in the page's order); the file's path.
        /// </summary>
        public string AttachFile(string fileName, string content, int index = 0)
        {
            var path = Path.Combine(Host.Options.DataFolder, "picked", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            Host.Options.Files.Enqueue(path);
            Host.Invoke(() =>
            {
                var page = (Element)Host.Popups.LastOrDefault() ?? Host.CurrentPage;
                var field = Descendants(page).OfType<ValidatableFileUploadTemplate>().ElementAt(index);
                var add = Descendants(field).OfType<View>().First(view => view.AutomationId == "AddFileButton");
                foreach (var tap in add.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    tap.SendTapped(add);
                }
            });
            Host.Pump(TimeSpan.FromMilliseconds(300));
            return path;
        }

        /// <summary>The view model of the dialog on top (the popup page's, or its content's).</summary>
        public T Dialog<T>() where T : class
        {
            T Found() => Host.Invoke(() => Host.Popups.LastOrDefault() is Element page ? Descendants(page).Select(e => e.BindingContext).OfType<T>().FirstOrDefault() : null);
            return Until(() => Found() != null) ? Found() : throw new TimeoutException($"No {typeof(T).Name} on top\n{string.Join("\n", Host.Lines)}");
        }

        /// <summary>The element and all its logical children, depth first.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        public async ValueTask DisposeAsync()
        {
            Host.Dispose();
            await Backend.DisposeAsync();
        }
    }
}
