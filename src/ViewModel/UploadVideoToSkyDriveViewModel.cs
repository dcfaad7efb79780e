/*
 * Runs the upload-and-share flow as a state machine on Mode: Intro on the page's init message,
 * Details once the sign-in message supplies a session, Uploading when StartCommand runs, then
 * Confirmation or Error. Start opens the exported GIF from isolated storage and uploads it with a
 * client built on the stored session. The upload handler closes the file and requests the item's
 * shared read link. The link handler passes that link to a shortener whose success callback sets
 * UploadedUri. Every failure goes through Failure, and Start relies on the Details step having
 * stored a session.
 */
namespace Timelapse2.ViewModel
{
    using System;
    using System.Windows.Input;
    
    using Microsoft.Live;
    using System.IO.IsolatedStorage;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Timelapse2.Helpers;
    using Timelapse2.Messages;
    using Timelapse2.Infra;

    public class UploadVideoToSkyDriveViewModel : ProjectCentricViewModelBase
    {
        public UploadVideoToSkyDriveViewModel()
        {
            if (IsInDesignMode)
            {
                this.Mode = UploadToSkyDriveMode.Uploading;
                this.UploadedUri = new Uri("http://j.mp/cojahsH");
            }

            // Both registrations use this instance as recipient, so they react to matching
            // messages sent on the default messenger.
            Messenger.Default.Register<UploadInitMessage>(this, m =>
                    {
                        Mode = UploadToSkyDriveMode.Intro;
                    });

            Messenger.Default.Register<UploadAuthenticatedMessage>(this, m =>
                    {
                        Mode = UploadToSkyDriveMode.Details;
                        // Start and the link request both build their Live Connect clients from
                        // the session stored here.
                        liveSession = m.Session;
                    });

            StartCommand = new RelayCommand(Start);
            // The report body is UploadingErrorMessage, which Failure fills with the full
            // exception text.
            SendErrorReport = new RelayCommand(() => Dispatcher(() =>
            {
                Utilities.SubmitErrorReport(errorType: "Hi, I encountered this error while uploading my timelapse to SkyDrive.", errorMessage: UploadingErrorMessage);
            }));

            // Month and day are not zero-padded, so the third month prints as 3, not 03. This
            // assignment replaces the field's initial default name.
            EnteredFilename = string.Format("My timelapse {0}-{1}-{2}.gif", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        }

        public ICommand SendErrorReport { get; set; }
        public ICommand StartCommand { get; set; }

        /// <summary>
        /// These are held in fields because the upload finishes asynchronously;
        /// UploadClient_Completed disposes both once it ends.
        /// </summary>
        private IsolatedStorageFileStream fileStream;
        private IsolatedStorageFile isoFile;
        private LiveConnectSession liveSession;

        public const string UploadedUriPropertyName = "UploadedUri";
        private Uri _uploadedUri = null;
        public Uri UploadedUri
        {
            get
            {
                return _uploadedUri;
            }

            set
            {
                if (_uploadedUri == value)
                {
                    return;
                }
                
                _uploadedUri = value;
                // This keeps the bound string form in step with the URI. It calls ToString on the
                // new value, so the value must not be null.
                UploadedUriString = value.ToString();
                
                RaisePropertyChanged(UploadedUriPropertyName);
            }
        }

        public const string UploadedUriStringPropertyName = "UploadedUriString";
        private string _uploadedUriString = "";
        public string UploadedUriString
        {
            get
            {
                return _uploadedUriString;
            }

            set
            {
                if (_uploadedUriString == value)
                {
                    return;
                }
                
                _uploadedUriString = value;
                
                RaisePropertyChanged(UploadedUriStringPropertyName);
            }
        }

        public const string UploadingErrorMessagePropertyName = "UploadingErrorMessage";
        private string _uploadingErrorMessage = "";
        public string UploadingErrorMessage
        {
            get
            {
                return _uploadingErrorMessage;
            }

            set
            {
                if (_uploadingErrorMessage == value)
                {
                    return;
                }
                
                _uploadingErrorMessage = value;
                
                RaisePropertyChanged(UploadingErrorMessagePropertyName);
            }
        }

        public const string ModePropertyName = "Mode";

        public bool IsConfirmation
        {
            get
            {
                return this.Mode == UploadToSkyDriveMode.Confirmation;
            }
        }

        public bool IsDetails
        {
            get
            {
                return this.Mode == UploadToSkyDriveMode.Details;        
            }
        }

        public bool IsError
        {
            get
            {
                return this.Mode == UploadToSkyDriveMode.Error;      
            }
        }

        public bool IsIntro
        {
            get
            {
                return this.Mode == UploadToSkyDriveMode.Intro;      
            }
        }

        public bool IsUploading
        {
            get
            {
                return this.Mode == UploadToSkyDriveMode.Uploading;      
            }            
        }

        private UploadToSkyDriveMode _mode;
        public UploadToSkyDriveMode Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                if (_mode == value)
                {
                    return;
                }
                
                _mode = value;
                
                // IsIntro, IsDetails, IsUploading, IsError and IsConfirmation have no storage of
                // their own, so each is raised here whenever Mode changes, or bindings would keep
                // stale values.
                RaisePropertyChanged(ModePropertyName);
                RaisePropertyChanged("IsIntro");
                RaisePropertyChanged("IsDetails");
                RaisePropertyChanged("IsUploading");
                RaisePropertyChanged("IsError");
                RaisePropertyChanged("IsConfirmation");
            }
        }

        public const string EnteredFilenamePropertyName = "EnteredFilename";
        private string _enteredFilename = "mytimelapse.gif";
        public string EnteredFilename
        {
            get
            {
                return _enteredFilename;
            }

            set
            {
                if (_enteredFilename == value)
                {
                    return;
                }
                
                _enteredFilename = value;

                RaisePropertyChanged(EnteredFilenamePropertyName);
            }
        }

        private void Start()
        {
            // Switching mode first moves the view to the uploading state before the file is
            // opened.
            Mode = UploadToSkyDriveMode.Uploading;
            ProgressIndicator(true, "");
            uploadClient = new LiveConnectClient(liveSession);
            // The completion handler is attached before UploadAsync is called, so it is in place
            // when the upload begins.
            uploadClient.UploadCompleted += new EventHandler<LiveOperationCompletedEventArgs>(UploadClient_Completed);
            isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            // Opens the exported GIF read-only. The stream stays open until the completion handler
            // disposes it, and a missing file throws here before any upload starts.
            fileStream = isoFile.OpenFile(Project.ExportedGif, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            var filename = Utilities.SanitizeFilename(EnteredFilename);
            // EndsWith is case-sensitive, so "clip" becomes "clip.gif", "clip.GIF" becomes
            // "clip.GIF.gif", and "clip.gif" is kept as is.
            if (!filename.Trim().EndsWith(".gif"))
            {
                filename = filename + ".gif";
            }
            // Uploads to the signed-in user's me/skydrive folder under the sanitized name.
            uploadClient.UploadAsync("me/skydrive", filename, true, fileStream, null);
        }
        /// <summary>
        /// A new client is created on each Start call, with its own completion subscription.
        /// </summary>
        LiveConnectClient uploadClient = null;

        private void UploadClient_Completed(object sender, LiveOperationCompletedEventArgs args)
        {

            Dispatcher(() => 
                {
                    // Both handles are released before the error check, so the file is closed
                    // after success and failure alike.
                    fileStream.Dispose();
                    isoFile.Dispose();

                    if (args.Error != null)
                    {
                        Failure(args.Error);
                        return;
                    }

                    // The upload result's id names the new file; appending /shared_read_link
                    // requests a public read link for it.
                    string href = (string)(args.Result["id"]);

                    LiveConnectClient client = new LiveConnectClient(liveSession);

                    client.GetAsync(href + "/shared_read_link");
                    client.GetCompleted +=new EventHandler<LiveOperationCompletedEventArgs>(PublicLinkClient_Completed);
                }
            );

        }

        /// <summary>
        /// This is the common exit for the upload, link and shortening steps. It stops the progress
        /// indicator and stores the exception's ToString, which includes type, message and stack
        /// trace, for display and the error report.
        /// </summary>
        private void Failure(Exception error)
        {
            ProgressIndicator(false, "");
            this.Mode = UploadToSkyDriveMode.Error;
            this.UploadingErrorMessage = error.ToString();
        }

        private void PublicLinkClient_Completed(object sender, LiveOperationCompletedEventArgs args)
        {
            Dispatcher(() => 
                {
                   if (args.Error != null)
                    {
                        Failure(args.Error);
                        return;
                    }
                    
                    // The link field of the result holds the long shareable URL that is shortened
                    // next.
                    string longLink = (string)(args.Result["link"]);

                    var shortener = new BitlyShortener();
                    // On success, the callback switches to Confirmation and sets UploadedUri,
                    // which the page's share and copy buttons read; Failure is passed as the other
                    // callback.
                    shortener.ShortenLink(longLink,
                        (shortLink) =>
                        {
                            Mode = UploadToSkyDriveMode.Confirmation;
                            UploadedUri = new Uri(shortLink, UriKind.Absolute);

                            ProgressIndicator(false, "");
                        },
                        Failure);
                }
            );
        }
    }
}
