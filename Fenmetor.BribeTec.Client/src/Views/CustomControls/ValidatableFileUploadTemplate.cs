/*
 * Shows a form's file field and keeps it in step with the bound FileValue. A tap on the add row
 * runs PickFileAsync, which resolves a file picker, checks the picked file's size, stores it in
 * the FileValue's single or multiple slot, redraws the rows and sends the "File" message. A tap on
 * a row's cross runs RemoveFile, which redraws and sends the same message. OnFileChanged moves the
 * PropertyChanged subscription to each newly bound FileValue, so changes made elsewhere also
 * redraw the rows. ShowErrors puts either a message from the picking step or the first non-empty
 * bound error under the field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The file field of a form: the chosen file (or files, when the FileValue allows several),
    /// each with a cross that removes it, and a button that picks another through the platform's
    /// file picker, refusing files larger than MaximumFileSizeBytes. Every change of the files is
    /// announced with the MessagingCenter message "File", sent by this control, so pages can
    /// re-check their commands. Errors show under the field.
    /// </summary>
    public class ValidatableFileUploadTemplate : ContentView
    {
        public const string FileMessage = "File";

        /// <summary>
        /// Two-way, so a FileValue created here when none is bound flows back to the binding
        /// source.
        /// </summary>
        public static readonly BindableProperty FileProperty =
            BindableProperty.Create(nameof(File), typeof(FileValue), typeof(ValidatableFileUploadTemplate), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableFileUploadTemplate)bindable).OnFileChanged((FileValue)oldValue, (FileValue)newValue));

        /// <summary>
        /// Only assigning a different list calls ShowErrors; adding entries to the same list raises
        /// no change.
        /// </summary>
        public static readonly BindableProperty ErrorsProperty =
            BindableProperty.Create(nameof(Errors), typeof(List<string>), typeof(ValidatableFileUploadTemplate), new List<string>(),
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableFileUploadTemplate)bindable).ShowErrors());

        /// <summary>
        /// Largest file accepted; 0 or less leaves the limit to the picker (9 MB).
        /// </summary>
        public static readonly BindableProperty MaximumFileSizeBytesProperty =
            BindableProperty.Create(nameof(MaximumFileSizeBytes), typeof(int), typeof(ValidatableFileUploadTemplate), 0);

        private readonly StackLayout _filesLayout;
        private readonly Label _errorLabel;
        /// <summary>
        /// Set while a pick is in progress so that a second tap during it is ignored.
        /// </summary>
        private bool _isPicking;

        public ValidatableFileUploadTemplate()
        {
            _filesLayout = new StackLayout { Spacing = 4 };
            _errorLabel = new Label { FontSize = 12, TextColor = Color.Red, IsVisible = false };

            var addButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Padding = new Thickness(0, 8),
                AutomationId = "AddFileButton",
                Children =
                {
                    new FontIcon { Icon = "thl-add-attachment", FontSize = 22, VerticalOptions = LayoutOptions.Center },
                    new Label { Text = Translate("LblAddFile", "Add file"), VerticalOptions = LayoutOptions.Center }
                }
            };
            var addTap = new TapGestureRecognizer();
            // ConfigureAwait(true) resumes on the UI thread, which the layout and label updates
            // after the await need.
            addTap.Tapped += async (sender, args) => await PickFileAsync().ConfigureAwait(true);
            addButton.GestureRecognizers.Add(addTap);

            // The rows come first, then the add row, then the error label.
            Content = new StackLayout { Spacing = 4, Children = { _filesLayout, addButton, _errorLabel } };
        }

        public FileValue File
        {
            get => (FileValue)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }

        public List<string> Errors
        {
            get => (List<string>)GetValue(ErrorsProperty);
            set => SetValue(ErrorsProperty, value);
        }

        public int MaximumFileSizeBytes
        {
            get => (int)GetValue(MaximumFileSizeBytesProperty);
            set => SetValue(MaximumFileSizeBytesProperty, value);
        }

        private IEnumerable<FileModel> Files
        {
            get
            {
                var file = File;
                if (file == null)
                {
                    return Enumerable.Empty<FileModel>();
                }

                // In multi-file mode this yields the collection, or nothing when it is null; in
                // single mode it yields the one file, or nothing.
                return file.IsMultiFileEnabled
                    ? (IEnumerable<FileModel>)file.MultipleFilesValue ?? Enumerable.Empty<FileModel>()
                    : file.SingleFile == null ? Enumerable.Empty<FileModel>() : new[] { file.SingleFile };
            }
        }

        private async Task PickFileAsync()
        {
            // A disabled control or a pick already running does nothing.
            if (_isPicking || !IsEnabled)
            {
                return;
            }

            _isPicking = true;
            try
            {
                var picker = ResolveFilePicker();
                if (picker == null)
                {
                    ShowErrors(Translate("FilePickerNotAvailable", "Files cannot be picked on this device."));
                    return;
                }

                // The limit is cast to uint only when positive, so a zero or negative setting uses
                // the picker's own limit.
                var picked = MaximumFileSizeBytes > 0
                    ? await picker.PickFile((uint)MaximumFileSizeBytes).ConfigureAwait(true)
                    : await picker.PickFile().ConfigureAwait(true);
                // A null result, such as a cancelled pick, changes nothing and sends no message.
                if (picked == null)
                {
                    return;
                }

                // The size is checked again here from the content, whatever the picker applied.
                if (MaximumFileSizeBytes > 0 && SizeOf(picked) > MaximumFileSizeBytes)
                {
                    // Integer division: a limit of 5,000,000 bytes shows as 4 MB, and any limit
                    // under 1 MB shows as 0.
                    ShowErrors(string.Format(Translate("FileTooLargeMessage", "The file is larger than {0} MB."), MaximumFileSizeBytes / (1024 * 1024)));
                    // The message is sent even though nothing changed, so pages re-check their
                    // commands after a refusal.
                    MessagingCenter.Send(this, FileMessage);
                    return;
                }

                // Assigning a new FileValue runs OnFileChanged, which subscribes to it before the
                // file is stored.
                var file = File ?? (File = new FileValue());
                if (file.IsMultiFileEnabled)
                {
                    if (file.MultipleFilesValue == null)
                    {
                        file.MultipleFilesValue = new ObservableCollection<FileModel>();
                    }

                    file.MultipleFilesValue.Add(picked);
                }
                else
                {
                    file.SingleFile = picked;
                }

                // The rows are redrawn directly instead of being left to File_PropertyChanged.
                ShowFiles();
                // With no argument this replaces an earlier picker message with the bound errors,
                // or hides the label.
                ShowErrors();
                MessagingCenter.Send(this, FileMessage);
            }
            catch (Exception exception)
            {
                // The exception is tracked and not rethrown, so it cannot escape the async tap
                // handler.
                Telemetry.TrackError(exception);
            }
            finally
            {
                // Cleared in finally so a failed pick does not block later taps.
                _isPicking = false;
            }
        }

        private void RemoveFile(FileModel fileModel)
        {
            var file = File;
            if (file == null)
            {
                return;
            }

            if (file.IsMultiFileEnabled)
            {
                // In multi-file mode the file is removed from the collection by the collection's
                // own equality.
                file.MultipleFilesValue?.Remove(fileModel);
            }
            else if (ReferenceEquals(file.SingleFile, fileModel))
            {
                file.SingleFile = null;
            }

            ShowFiles();
            MessagingCenter.Send(this, FileMessage);
        }

        private void OnFileChanged(FileValue oldValue, FileValue newValue)
        {
            if (oldValue != null)
            {
                // Unsubscribing keeps a FileValue that is no longer bound from redrawing this
                // control.
                oldValue.PropertyChanged -= File_PropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += File_PropertyChanged;
            }

            ShowFiles();
        }

        private void File_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The rebuild is queued on the main thread, whatever thread raised the change.
            Device.BeginInvokeOnMainThread(ShowFiles);
        }

        private void ShowFiles()
        {
            _filesLayout.Children.Clear();
            // The files are copied first, then every row is rebuilt; each cross's handler captures
            // its own fileModel.
            foreach (var fileModel in Files.ToList())
            {
                var removeIcon = new FontIcon { Icon = "thl-cross", FontSize = 14, VerticalOptions = LayoutOptions.Center, AutomationId = "RemoveFile" };
                var removeTap = new TapGestureRecognizer();
                removeTap.Tapped += (sender, args) => RemoveFile(fileModel);
                removeIcon.GestureRecognizers.Add(removeTap);

                _filesLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new FontIcon { Icon = "thl-file", FontSize = 20, VerticalOptions = LayoutOptions.Center },
                        new Label { Text = fileModel.FileName, LineBreakMode = LineBreakMode.MiddleTruncation, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center },
                        removeIcon
                    }
                });
            }
        }

        private void ShowErrors(string message = null)
        {
            // An explicit message wins; otherwise the first non-empty entry of Errors is shown,
            // and none hides the label.
            var error = message ?? Errors?.FirstOrDefault(e => !string.IsNullOrEmpty(e));
            _errorLabel.Text = error;
            _errorLabel.IsVisible = !string.IsNullOrEmpty(error);
        }

        private static long SizeOf(FileModel fileModel)
        {
            if (string.IsNullOrEmpty(fileModel.Base64Content))
            {
                return 0;
            }

            // Four base64 characters carry three bytes, less the padding.
            var content = fileModel.Base64Content;
            var padding = content.EndsWith("==") ? 2 : content.EndsWith("=") ? 1 : 0;
            // For example, a 12-character string ending in one "=" gives 12 / 4 * 3 - 1 = 8 bytes.
            return content.Length / 4L * 3 - padding;
        }

        private static IFilePickerService ResolveFilePicker()
        {
            // The Autofac container is tried first, then Xamarin's DependencyService; a null
            // result makes PickFileAsync show the not-available message.
            if (AppContainer.Container != null && AppContainer.Container.TryResolve(out IFilePickerService filePicker))
            {
                return filePicker;
            }

            return DependencyService.Get<IFilePickerService>();
        }

        private static string Translate(string key, string fallback)
        {
            var text = Translator.Instance?.Translate(key);
            // A missing translation, or one that only echoes the key, gives the fallback, so
            // "LblAddFile" coming back unchanged shows "Add file".
            return string.IsNullOrEmpty(text) || text == key ? fallback : text;
        }
    }
}
