// Host stand-in (the missing phone head): the real AppSetup with the platform services a head
// registers after the app's own (later registrations win): files in a data folder, toasts,
// status bar, device language, closing the app, the file picker, the file viewer, the bundled
// assets' address and the user-activity tracker's input hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.AppStart;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Util;
using MimeKit;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Host
{
    public class HostAppSetup : AppSetup
    {
        private readonly HostRunner _host;

        public HostAppSetup(HostRunner host)
        {
            _host = host;
        }

        public override IContainer CreateContainer()
        {
            var container = base.CreateContainer();

            // The tracker ends an idle shared-device session through the app's sign-out (Manager).
            ((UserActivityTrackerBase)container.Resolve<IUserActivityTracker>()).AuthorizationService =
                container.ResolveKeyed<IApiService>("Manager") as IAuthorizationService;
            return container;
        }

        protected override void RegisterDependencies(ContainerBuilder containerBuilder)
        {
            base.RegisterDependencies(containerBuilder);

            containerBuilder.RegisterInstance(new HostFileHelper(_host)).As<IFileHelper>();
            containerBuilder.RegisterInstance(new HostToastMessageHelper(_host)).As<IToastMessageHelper>();
            containerBuilder.RegisterInstance(new HostStatusBarColorHelper()).As<IStatusBarColorHelper>();
            containerBuilder.RegisterInstance(new HostLocalize()).As<ILocalize>();
            containerBuilder.RegisterInstance(new HostCloseApplication(_host)).As<ICloseApplication>();
            containerBuilder.RegisterInstance(new HostFilePicker(_host)).As<IFilePickerService>();
            containerBuilder.RegisterInstance(new HostBaseAssetsUrl()).As<IBaseAssetsUrl>();
            containerBuilder.RegisterInstance(new HostOpenFile(_host)).As<IOpenFile>();
            containerBuilder.RegisterType<HostUserActivityTracker>().As<IUserActivityTracker>().SingleInstance();
        }

        /// <summary>
        /// The app's settings file, with its server address replaced by the host's (a test's
        /// in-process server) and the host's own settings laid over it.
        /// </summary>
        protected override void AddConfigurations(IConfigurationBuilder builder)
        {
            var settings = new SettingsCapture();
            base.AddConfigurations(settings);
            var original = settings.Values["api.base_url"].TrimEnd('/');
            foreach (var pair in settings.Values)
            {
                builder.Add(pair.Key, _host.Options.BaseUrl == null ? pair.Value : pair.Value?.Replace(original, _host.Options.BaseUrl.TrimEnd('/')));
            }

            builder.Add(_host.Options.Settings);
        }

        private sealed class SettingsCapture : IConfigurationBuilder
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public void Add(string key, string value) => Values[key] = value;

            public void Add(Dictionary<string, string> configurations)
            {
                foreach (var pair in configurations)
                {
                    Values[pair.Key] = pair.Value;
                }
            }

            public IConfiguration Build() => throw new NotSupportedException();
        }
    }

    /// <summary>The app's files live in the host's data folder (downloads and temporary files below it).</summary>
    public sealed class HostFileHelper : IFileHelper
    {
        private readonly HostRunner _host;

        public HostFileHelper(HostRunner host)
        {
            _host = host;
        }

        public string GetLocalFilePath(string filename) => Path.Combine(Folder(null), filename);

        public string GetDownloadFilePath(string fileName) => Path.Combine(Folder("downloads"), fileName);

        public string GetTemporaryFilePath(string fileName) => Path.Combine(Folder("tmp"), fileName);

        /// <summary>A device opens the file in a viewer; the host prints it.</summary>
        public void ShowDocumentFile(string filePath, string mimeType) => _host.Print($"open: {filePath} ({mimeType})");

        public void WriteFileStream(MimeEntity attachment, DocumentAttachment emlDocumentAttachment)
        {
            using (var stream = File.Create(GetDownloadFilePath(emlDocumentAttachment.FileName)))
            {
                if (attachment is MimePart part)
                {
                    part.Content.DecodeTo(stream);
                }
                else
                {
                    attachment.WriteTo(stream);
                }
            }
        }

        private string Folder(string name)
        {
            var folder = name == null ? _host.Options.DataFolder : Path.Combine(_host.Options.DataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public sealed class HostToastMessageHelper : IToastMessageHelper
    {
        private readonly HostRunner _host;

        public HostToastMessageHelper(HostRunner host)
        {
            _host = host;
        }

        public Task Toast(string title, string message)
        {
            _host.Print($"toast: {title} | {message}");
            return Task.CompletedTask;
        }
    }

    /// <summary>No status bar to tint.</summary>
    public sealed class HostStatusBarColorHelper : IStatusBarColorHelper
    {
        public void ChangeStatusBarColor(Color color)
        {
        }
    }

    public sealed class HostLocalize : ILocalize
    {
        public System.Globalization.CultureInfo DeviceCultureInfo { get; } = new System.Globalization.CultureInfo("en-US");
    }

    /// <summary>
    /// The platform's file picker: hands the app the next file the user names (HostOptions.Files,
    /// the host's --file option), refusing one larger than the size the app allows; none named is
    /// a picker the user cancelled.
    /// </summary>
    public sealed class HostFilePicker : IFilePickerService
    {
        private readonly HostRunner _host;

        public HostFilePicker(HostRunner host)
        {
            _host = host;
        }

        public Task<FileModel> PickFile(uint maxFileSize = 9437184, bool skipStorageAccessRequest = false)
        {
            if (!_host.Options.Files.TryDequeue(out var path))
            {
                _host.Print("file: none chosen");
                return Task.FromResult<FileModel>(null);
            }

            var content = File.ReadAllBytes(path);
            if (content.Length > maxFileSize)
            {
                _host.Print($"file: {Path.GetFileName(path)} is larger than {maxFileSize} bytes");
                return Task.FromResult<FileModel>(null);
            }

            _host.Print($"file: {Path.GetFileName(path)}");
            return Task.FromResult(new FileModel
            {
                FileName = Path.GetFileName(path),
                Url = new Uri(path).AbsoluteUri,
                ContentType = MimeTypes.GetMimeType(path),
                Base64Content = Convert.ToBase64String(content)
            });
        }
    }

    /// <summary>The app's bundled assets (the web views' fonts) are the files beside the host's program.</summary>
    public sealed class HostBaseAssetsUrl : IBaseAssetsUrl
    {
        public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
    }

    /// <summary>The platform's file viewer: a device opens the file in the app that shows its type; the host prints it.</summary>
    public sealed class HostOpenFile : IOpenFile
    {
        private readonly HostRunner _host;

        public HostOpenFile(HostRunner host)
        {
            _host = host;
        }

        public Task OpenFileAsync(string filePath, string contentType)
        {
            _host.Print($"open: {filePath} ({contentType})");
            return Task.CompletedTask;
        }
    }

    public sealed class HostCloseApplication : ICloseApplication
    {
        private readonly HostRunner _host;

        public HostCloseApplication(HostRunner host)
        {
            _host = host;
        }

        public void TerminateApplication() => _host.Close("the app closed itself");
    }

    /// <summary>The platform's user-activity tracker: the shared logic of Client.Core; no input to hook here.</summary>
    public sealed class HostUserActivityTracker : UserActivityTrackerBase, IUserActivityTracker
    {
        public HostUserActivityTracker(ISettingsService settingsService, IDeviceTypeService deviceTypeService, IConfiguration configuration, INavigationService navigationService)
            : base(settingsService, deviceTypeService, configuration, navigationService)
        {
        }

        public override void StartTrackingUserInput()
        {
        }

        public override void StopTrackingUserInput()
        {
        }
    }
}
