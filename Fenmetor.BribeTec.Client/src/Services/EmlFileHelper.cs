using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// Downloads an e-mail (.eml) file with the signed-in user's token and keeps it in the
    /// download folder under its original file name (the name the server gives, else the last
    /// segment of the address). The message read from it is published in EmlMessage.
    /// </summary>
    public class EmlFileHelper : IEmlFileHelper
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly IFileHelper _fileHelper;
        private readonly IMimeMessageHelper _mimeMessageHelper;
        private readonly IApiService _manager;
        private EmlMessage _emlMessage;

        public EmlFileHelper(IFileHelper fileHelper, IMimeMessageHelper mimeMessageHelper, IIndex<string, IApiService> apiServices)
        {
            _fileHelper = fileHelper;
            _mimeMessageHelper = mimeMessageHelper;
            // Taken while the scope that builds this helper is alive: the page's scope is gone by
            // the time a download runs.
            _manager = apiServices.TryGetValue("Manager", out var manager) ? manager : null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EmlMessage EmlMessage
        {
            get => _emlMessage;
            set
            {
                if (!ReferenceEquals(_emlMessage, value))
                {
                    _emlMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// False when the address is empty, the server refuses or the file cannot be read as a
        /// message; errors are tracked, not thrown.
        /// </summary>
        public async Task<bool> DownloadEmlFile(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    var token = _manager?.AuthToken;
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }

                    using (var response = await HttpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return false;
                        }

                        var fileName = GetFileName(response, url);
                        var path = _fileHelper.GetDownloadFilePath(fileName);
                        var folder = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        using (var file = File.Create(path))
                        {
                            await response.Content.CopyToAsync(file).ConfigureAwait(false);
                        }

                        var message = await _mimeMessageHelper.LoadAsync(path).ConfigureAwait(false);
                        EmlMessage = new EmlMessage { Id = message.MessageId ?? fileName };
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Telemetry.TrackError(exception);
                return false;
            }
        }

        private static string GetFileName(HttpResponseMessage response, string url)
        {
            var disposition = response.Content.Headers.ContentDisposition;
            var name = (disposition?.FileNameStar ?? disposition?.FileName)?.Trim('"');
            if (string.IsNullOrWhiteSpace(name))
            {
                var segment = new Uri(url).Segments.LastOrDefault()?.Trim('/');
                name = string.IsNullOrWhiteSpace(segment) ? "message" : Uri.UnescapeDataString(segment);
            }

            // Only the name is kept, so a server-given path cannot leave the download folder.
            name = Path.GetFileName(name);
            return Path.HasExtension(name) ? name : name + ".eml";
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
