/*
 * Holds one lazily created instance of each page view model in static fields, so every locator
 * instance and every static caller share them. Each view model has a static getter that creates it
 * on first use and an instance getter that forwards to it for XAML binding. A Create method builds
 * it only when its field is null. A Clear method calls its Cleanup and nulls the field, so the
 * next access builds a new one. Cleanup clears all of them.
 */
namespace Timelapse2.ViewModel
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Each field stays null until its view model is first requested or created, and returns to
        /// null after the matching Clear call.
        /// </summary>
        private static MainViewModel _main;
        private static RecordViewModel _record;
        private static PlayViewModel _play;
        private static OpenViewModel _open;
        private static ExportPhotosViewModel _exportPhotos;
        private static SettingsViewModel _settings;
        private static ExportVideoViewModel _exportVideo;
        private static UploadVideoToSkyDriveViewModel _uploadVideoToSkyDrive;
        private static UploadVideoViewModel _uploadVideo;
        private static UploadVideoToAzureViewModel _uploadVideoToAzure;

        public ViewModelLocator()
        {
            // Only the first locator actually builds MainViewModel; later ones find the static
            // field already set and reuse it.
            CreateMain();
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            // Clears the main view model first and the Azure upload one last; each Clear is a
            // no-op when its view model was never created.
            ClearMain();
            ClearRecord();
            ClearPlay();
            ClearOpen();
            ClearExportPhotos();
            ClearSettings();
            ClearUploadVideo();
            ClearExportVideo();
            ClearUploadToSkyDrive();
            ClearUploadVideoToAzure();
        }

        public static void CreateMain()
        {
            // The null check makes this idempotent, so calls from the constructor and from
            // MainStatic yield one shared instance.
            if (_main == null)
                _main = new MainViewModel();
        }

        /// <summary>
        /// Instance wrapper so XAML can bind through a locator resource; it returns the same object
        /// as MainStatic.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ViewModelLocator.MainStatic;
            }
        }

        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                    CreateMain();

                return _main;
            }
        }

        public static void ClearMain()
        {
            if (_main == null)
                return;

            // MainViewModel does not override Cleanup, so this runs the base ViewModelBase
            // cleanup, which unregisters it from the default messenger before the field is
            // cleared.
            _main.Cleanup();
            _main = null;
        }

        public static void CreateRecord()
        {
            if (_record == null)
                _record = new RecordViewModel();
        }

        public RecordViewModel Record
        {
            get
            {
                return ViewModelLocator.RecordStatic;
            }
        }

        /// <summary>
        /// Unlike Main, the record view model is not created by the constructor; it appears on the
        /// first read here or on a CreateRecord call.
        /// </summary>
        public static RecordViewModel RecordStatic
        {
            get
            {
                if (_record == null)
                    CreateRecord();

                return _record;
            }
        }

        public static void ClearRecord()
        {
            if (_record == null)
                return;

            _record.Cleanup();
            _record = null;
        }

        /// <summary>
        /// Reading PlayStatic after ClearPlay builds a new PlayViewModel rather than returning the
        /// cleaned-up one.
        /// </summary>
        public static PlayViewModel PlayStatic
        {
            get
            {
                if (_play == null)
                    CreatePlay();

                return _play;
            }
        }

        public PlayViewModel Play
        {
            get
            {
                return ViewModelLocator.PlayStatic;
            }
        }

        public static void ClearPlay()
        {
            if (_play == null)
                return;

            _play.Cleanup();
            _play = null;
        }

        public static void CreatePlay()
        {
            if (_play == null)
                _play = new PlayViewModel();
        }

        /// <summary>
        /// MainViewModel.ViewProject sets Project on this shared instance, creating it if needed,
        /// before sending the navigation message.
        /// </summary>
        public static OpenViewModel OpenStatic
        {
            get
            {
                if (_open == null)
                    CreateOpen();

                return _open;
            }
        }

        public OpenViewModel Open
        {
            get
            {
                return ViewModelLocator.OpenStatic;
            }
        }

        public static void ClearOpen()
        {
            if (_open == null)
                return;

            // The project set by ViewProject lives on this old instance; the next read of
            // OpenStatic builds a separate one.
            _open.Cleanup();
            _open = null;
        }

        public static void CreateOpen()
        {
            if (_open == null)
                _open = new OpenViewModel();
        }

        public static ExportPhotosViewModel ExportPhotosStatic
        {
            get
            {
                if (_exportPhotos == null)
                    CreateExportPhotos();

                return _exportPhotos;
            }
        }

        public ExportPhotosViewModel ExportPhotos
        {
            get
            {
                return ViewModelLocator.ExportPhotosStatic;
            }
        }

        public static void ClearExportPhotos()
        {
            if (_exportPhotos == null)
                return;

            _exportPhotos.Cleanup();
            _exportPhotos = null;
        }

        public static void CreateExportPhotos()
        {
            if (_exportPhotos == null)
                _exportPhotos = new ExportPhotosViewModel();
        }

        /// <summary>
        /// The Settings page sends its refresh message targeted at SettingsViewModel, which reaches
        /// only instances registered with the messenger, so it has no effect while no instance
        /// exists.
        /// </summary>
        public static SettingsViewModel SettingsStatic
        {
            get
            {
                if (_settings == null)
                    CreateSettings();

                return _settings;
            }
        }

        public SettingsViewModel Settings
        {
            get
            {
                return ViewModelLocator.SettingsStatic;
            }
        }

        public static void ClearSettings()
        {
            if (_settings == null)
                return;

            _settings.Cleanup();
            _settings = null;
        }

        public static void CreateSettings()
        {
            if (_settings == null)
                _settings = new SettingsViewModel();
        }

        /// <summary>
        /// The export video view model follows the same lazy pattern: it is created here on first
        /// read if CreateExportVideo has not already run.
        /// </summary>
        public static ExportVideoViewModel ExportVideoStatic
        {
            get
            {
                if (_exportVideo == null)
                    CreateExportVideo();

                return _exportVideo;
            }
        }

        public ExportVideoViewModel ExportVideo
        {
            get
            {
                return ViewModelLocator.ExportVideoStatic;
            }
        }

        public static void ClearExportVideo()
        {
            if (_exportVideo == null)
                return;

            _exportVideo.Cleanup();
            _exportVideo = null;
        }

        public static void CreateExportVideo()
        {
            if (_exportVideo == null)
                _exportVideo = new ExportVideoViewModel();
        }

        /// <summary>
        /// The SkyDrive upload view model's create and clear methods are named
        /// CreateUploadToSkyDrive and ClearUploadToSkyDrive rather than following the property
        /// name.
        /// </summary>
        public static UploadVideoToSkyDriveViewModel UploadVideoToSkyDriveStatic
        {
            get
            {
                if (_uploadVideoToSkyDrive == null)
                    CreateUploadToSkyDrive();

                return _uploadVideoToSkyDrive;
            }
        }

        public UploadVideoToSkyDriveViewModel UploadVideoToSkyDrive
        {
            get
            {
                return ViewModelLocator.UploadVideoToSkyDriveStatic;
            }
        }

        public static void ClearUploadToSkyDrive()
        {
            if (_uploadVideoToSkyDrive == null)
                return;

            _uploadVideoToSkyDrive.Cleanup();
            _uploadVideoToSkyDrive = null;
        }

        public static void CreateUploadToSkyDrive()
        {
            if (_uploadVideoToSkyDrive == null)
                _uploadVideoToSkyDrive = new UploadVideoToSkyDriveViewModel();
        }

        /// <summary>
        /// Reading UploadVideo or UploadVideoStatic returns one shared instance until
        /// ClearUploadVideo runs.
        /// </summary>
        public static UploadVideoViewModel UploadVideoStatic
        {
            get
            {
                if (_uploadVideo == null)
                    CreateUploadVideo();

                return _uploadVideo;
            }
        }

        public UploadVideoViewModel UploadVideo
        {
            get
            {
                return ViewModelLocator.UploadVideoStatic;
            }
        }

        public static void ClearUploadVideo()
        {
            if (_uploadVideo == null)
                return;

            _uploadVideo.Cleanup();
            _uploadVideo = null;
        }

        public static void CreateUploadVideo()
        {
            if (_uploadVideo == null)
                _uploadVideo = new UploadVideoViewModel();
        }

        public static UploadVideoToAzureViewModel UploadVideoToAzureStatic
        {
            get
            {
                if (_uploadVideoToAzure == null)
                    CreateUploadVideoToAzure();

                return _uploadVideoToAzure;
            }
        }

        public UploadVideoToAzureViewModel UploadVideoToAzure
        {
            get
            {
                return ViewModelLocator.UploadVideoToAzureStatic;
            }
        }

        /// <summary>
        /// This is also the last step of Cleanup; calling it when nothing was created just returns.
        /// </summary>
        public static void ClearUploadVideoToAzure()
        {
            if (_uploadVideoToAzure == null)
                return;

            _uploadVideoToAzure.Cleanup();
            _uploadVideoToAzure = null;
        }

        /// <summary>
        /// Builds the Azure upload view model only if absent; UploadVideoToAzureStatic calls this
        /// on first read.
        /// </summary>
        public static void CreateUploadVideoToAzure()
        {
            if (_uploadVideoToAzure == null)
                _uploadVideoToAzure = new UploadVideoToAzureViewModel();
        }
    }
}
