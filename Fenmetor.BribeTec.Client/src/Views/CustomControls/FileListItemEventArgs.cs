using Fenmetor.BribeTec.Common.Data;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// Files list item event arguments.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileListItemEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="FileListItemEventArgs"/>.
        /// </summary>
        /// <param name="item">Uploaded file model.</param>
        public FileListItemEventArgs(FileModel item)
        {
            // The argument is stored without a null check, and the property stays settable, so
            // handlers should allow for a null or replaced UploadedFile.
            UploadedFile = item;
        }

        /// <summary>
        /// Gets or sets Uploaded file model.
        /// </summary>
        public FileModel UploadedFile { get; set; }
    }
}
