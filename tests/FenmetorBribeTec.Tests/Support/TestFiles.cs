/*
 * Two test doubles. TestFiles gives each instance its own new folder under the system temp path
 * and sends every local, download and temporary file name into that one folder. RecordingUi keeps
 * the toast messages in order and returns each translation key unchanged, so tests can assert on
 * keys rather than on translated text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using MimeKit;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>A fresh data folder per test, standing in for the device's app folder.</summary>
    public class TestFiles : IFileHelper
    {
        public TestFiles()
        {
            // The GUID in "N" format (32 hex digits, no dashes) gives each instance a separate
            // folder, so one test never sees another's files; nothing here deletes the folder
            // afterwards.
            Folder = Path.Combine(Path.GetTempPath(), "fenmetor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        /// <summary>
        /// Local, download and temporary paths all land in the same folder, so a file written under
        /// one kind can be read back under another.
        /// </summary>
        public string GetLocalFilePath(string filename) => Path.Combine(Folder, filename);

        public string GetDownloadFilePath(string fileName) => Path.Combine(Folder, fileName);

        public string GetTemporaryFilePath(string fileName) => Path.Combine(Folder, fileName);

        /// <summary>
        /// A test that reaches document display or attachment streaming fails with
        /// NotSupportedException.
        /// </summary>
        public void ShowDocumentFile(string filePath, string mimeType) => throw new NotSupportedException();

        public void WriteFileStream(MimeEntity attachment, DocumentAttachment emlDocumentAttachment) => throw new NotSupportedException();
    }

    /// <summary>Records the toasts shown and translates every key to itself.</summary>
    public class RecordingUi : IToastMessageHelper, ITranslator
    {
        public List<string> Toasts { get; } = new List<string>();

        public Task Toast(string title, string message)
        {
            // Only the message is kept and the title is dropped, so assertions compare message
            // keys alone.
            Toasts.Add(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Because of this identity mapping, view model messages reach tests as their resource
        /// keys, such as "AccountBlocked".
        /// </summary>
        public string Translate(string key) => key;
    }
}
