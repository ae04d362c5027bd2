/*
 * Keeps an image file's raw bytes as the setting value and shows them as a WPF image. The browse
 * command asks for a file, checks its name, reads its bytes and assigns them to Value. A change of
 * Value decodes the bytes into a frozen ImageSource and updates Image and HasImage. ComputeError
 * decodes the bytes again, so bytes that fail to decode are reported as an invalid image. The
 * cache reads and writes the value as a byte array, and the chosen file name is written with it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// A setting whose value is an image file chosen by the user.
    /// </summary>
    public sealed class ImageSettingItem : SettingViewModel
    {
        private static readonly Logger Log = new Logger("ImageSettingItem");

        private readonly Gallabex.IUserInteractionService _userInteractionService;
        /// <summary>
        /// Set only after a browsed file name passes validation; PersistValue passes it to the
        /// cache with the bytes.
        /// </summary>
        private string _fileName;
        private ImageSource _image;
        private readonly ICommand _browseForImageFileCommand;

        public ImageSettingItem(SettingDefinition definition, bool isLocked, Gallabex.IUserInteractionService userInteractionService)
            : base(definition, isLocked)
        {
            _userInteractionService = userInteractionService;
            _browseForImageFileCommand = new RelayCommand(BrowseForImageFile, null);
        }

        public ImageSource Image
        {
            get
            {
                return _image;
            }
            private set
            {
                // HasImage is computed from Image, so its change is raised only when SetProperty
                // reports that Image actually changed.
                if (SetProperty<ImageSource>(value, ref _image, "Image"))
                    OnPropertyChanged("HasImage");
            }
        }

        public bool HasImage
        {
            get
            {
                return Image != null;
            }
        }

        public ICommand BrowseForImageFileCommand
        {
            get
            {
                return _browseForImageFileCommand;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The base notification runs first, then a change of Value rebuilds the image from the
            // new bytes.
            base.OnPropertyChanged(propertyName);
            if (propertyName == "Value")
            {
                ImageSource image;
                // The result is ignored: if decoding fails, image stays null, so Image is cleared
                // and HasImage becomes false. ComputeError reports the failure instead.
                TryLoadImage(out image);
                Image = image;
            }
        }

        protected override string ComputeError()
        {
            ImageSource image;
            // Decodes the bytes again rather than reading Image; null or empty bytes count as
            // valid and give no error.
            if (TryLoadImage(out image))
                return null;
            return Gallabex.Properties.Resources.InvalidImageFile;
        }

        protected override async Task<OrgUnitSettingsCache.SettingResult<object>> GetValueResultAsync(OrgUnitSettingsCache cache)
        {
            // The cache is read as a byte array, and its value, override flag and unit are copied
            // into an object-typed result.
            var result = await cache.GetResultAsync<byte[]>(SettingCode);
            return new OrgUnitSettingsCache.SettingResult<object>
            {
                Value = result.Value,
                IsOverridden = result.IsOverridden,
                Unit = result.Unit
            };
        }

        protected override async Task<object> GetOverriddenValueAsync(OrgUnitSettingsCache cache)
        {
            return await cache.GetSettingFromSource<byte[]>(SettingCode);
        }

        protected override void PersistValue(OrgUnitSettingsCache cache)
        {
            cache.WriteSetting(SettingCode, _fileName, Value as byte[]);
        }

        private bool TryLoadImage(out ImageSource image)
        {
            image = null;
            byte[] bytes = Value as byte[];
            // Null or empty bytes mean no image is set, and that is not an error.
            if (bytes == null || bytes.Length == 0)
                return true;

            try
            {
                image = ImageExtensions.ToImageSource(bytes);
                // Freezing makes the WPF image read-only, so it can be used from other threads.
                image.Freeze();
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not load image");
                return false;
            }
        }

        private void BrowseForImageFile()
        {
            // If the supported extensions were ".png" and ".jpg", the filter would be
            // "<label>|*.png;*.jpg".
            string filter = string.Format("{0}|{1}",
                Gallabex.Properties.Resources.ImageFileFilter,
                string.Join(";", SettingRule.ImageFormatRule.SupportedExtensions.Select(extension => "*" + extension)));

            string path = _userInteractionService.SelectFileToOpen(Gallabex.Properties.Resources.SelectImageFile, null, filter);
            // A null or empty path means the dialog was cancelled, and the current value is kept.
            if (string.IsNullOrEmpty(path))
                return;

            string fileName = Path.GetFileName(path);
            string error;
            // Only the file name is validated here; ComputeError checks the content later, when
            // the bytes are decoded.
            if (!GetValidator().Validate(fileName, out error))
            {
                _userInteractionService.ShowErrorMessage(error, null);
                return;
            }

            _fileName = fileName;
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not read image file");
                _userInteractionService.ShowErrorMessage(Gallabex.Properties.Resources.ErrorReadingFile, null);
                return;
            }
            // The new bytes go through the Value setter, which triggers the image reload in
            // OnPropertyChanged.
            Value = bytes;
        }
    }
}
