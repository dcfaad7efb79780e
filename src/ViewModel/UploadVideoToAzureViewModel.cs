/*
 * Uploads a project's exported GIF and its thumbnail to blob storage and turns the result into a
 * short link, driving a Mode that the view binds through four derived flags. An
 * UploadToAzureInitMessage starts the chain: GetSas fetches a signature, then StartUploading,
 * UploadThumbnail, UploadGif, Uploaded and Shortened run in that order, each started from the
 * previous step's success. Errors go to Failed, and an empty signature goes to Unavailable with
 * the server's message. The store, open streams, blob name and worker sit in fields so later steps
 * and Failed can reach them.
 */
using GalaSoft.MvvmLight;
using Timelapse2.Model;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;
using System.Net;
using System.ComponentModel;
using System.Xml.Linq;
using System;
using System.IO.IsolatedStorage;
using System.IO;
using Timelapse2.Infra;
using Timelapse2.Helpers;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace Timelapse2.ViewModel
{
    public class UploadVideoToAzureViewModel : ProjectCentricViewModelBase
    {
        public const string ModePropertyName = "Mode";
        public const string UploadedUriPropertyName = "UploadedUri";
        public const string UploadedUriStringPropertyName = "UploadedUriString";
        public const string UnavailableErrorMessagePropertyName = "UnavailableErrorMessage";

        UploadToAzureMode _mode;
        public UploadToAzureMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                RaisePropertyChanged(ModePropertyName);
                // The four bool properties derive from Mode, so each needs its own change notice
                // for bindings to refresh.
                RaisePropertyChanged("IsUploading");
                RaisePropertyChanged("IsError");
                RaisePropertyChanged("IsConfirmation");
                RaisePropertyChanged("IsUnavailable");
            }
        }

        Uri _uploadedUri;
        public Uri UploadedUri
        {
            get { return _uploadedUri; }
            set
            {
                if (_uploadedUri == value)
                {
                    return;
                }

                _uploadedUri = value;
                // Keeps the string form in step, so a binding on UploadedUriString sees the link
                // as soon as the Uri is set.
                UploadedUriString = value.ToString();
                RaisePropertyChanged(UploadedUriPropertyName);
            }
        }

        string _uploadedUriString = "";
        public string UploadedUriString
        {
            get { return _uploadedUriString; }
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

        string _unavailableErrorMessage = "";
        public string UnavailableErrorMessage
        {
            get { return _unavailableErrorMessage; }
            set
            {
                if (_unavailableErrorMessage == value) return;
                _unavailableErrorMessage = value;
                RaisePropertyChanged(UnavailableErrorMessagePropertyName);
            }
        }

        /// <summary>
        /// Set only by Failed and read by SendErrorReport, so a report sent before any failure
        /// carries a null message.
        /// </summary>
        string UploadingErrorMessage;

        public bool IsConfirmation { get { return Mode == UploadToAzureMode.Confirmation; } }
        public ICommand SendErrorReport { get; set; }
        public bool IsError { get { return Mode == UploadToAzureMode.Error; } }
        public bool IsUploading { get { return Mode == UploadToAzureMode.Uploading; } }
        public bool IsUnavailable { get { return Mode == UploadToAzureMode.Unavailable; } }

        IsolatedStorageFileStream file;
        string filename;
        IsolatedStorageFile store;
        IsolatedStorageFileStream thumb;
        BackgroundWorker worker;

        public UploadVideoToAzureViewModel()
        {
            if (IsInDesignMode)
            {
                Mode = UploadToAzureMode.Uploading;
            }

            Messenger.Default.Register<UploadToAzureInitMessage>(this, m => {
                // Each init message restarts the whole chain from a fresh signature request.
                Mode = UploadToAzureMode.Uploading;
                GetSas();
            });

            SendErrorReport = new RelayCommand(() => {
                Dispatcher(() => {
                    Utilities.SubmitErrorReport("Hi, I encountered this error while uploading my timelapse to your servers.",UploadingErrorMessage);
                });
            });
        }

        void GetSas ()
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, args) => {
                if (args.Error != null)
                {
                    Failed(args.Error);
                    return;
                }

                // The reply's root element must carry both a value and a message attribute; value
                // is the signature and message explains why it is empty.
                XDocument doc = XDocument.Parse(args.Result);
                string sas = doc.Root.Attribute("value").Value;
                string message = doc.Root.Attribute("message").Value;
                
                if (string.IsNullOrEmpty(sas))
                {
                    Unavailable(message);
                    return;
                }

                StartUploading(sas);
            };

            // The Ticks query value differs on every call, so no cached copy of the signature file
            // is reused.
            client.DownloadStringAsync(new Uri("https://share.example/timelapsepro/sas.xml?nocache=" + DateTime.Now.Ticks, UriKind.Absolute));
        }

        void Unavailable ( string message )
        {
            UnavailableErrorMessage = message;
            // The message is stored before Mode changes, so any binding refreshed by the Mode
            // change already sees it.
            Mode = UploadToAzureMode.Unavailable;
        }

        void StartUploading(string sas)
        {
            ProgressIndicator(true,"");

            store = IsolatedStorageFile.GetUserStoreForApplication();

            Guid guid = Guid.NewGuid();
            // The blob name is a two-digit year, month and day plus a new GUID, shared by both
            // uploads; the thumbnail adds -t to it.
            filename = String.Format("{0:yyMMdd}-{1}", System.DateTime.Now, guid);

            UploadThumbnail(sas);
        }

        void UploadThumbnail(string sas)
        {
            // The thumbnail is read from export.jpg inside the folder named by the project ID.
            thumb = store.OpenFile(Project.ProjectID + "\\export.jpg", FileMode.Open, FileAccess.Read);

            worker = new BackgroundWorker();

            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                AzureBlobUploader uploader = new AzureBlobUploader(sas);
                uploader.Upload(filename + "-t", "image/jpg", thumb, () =>
                {
                    // The thumbnail stream is closed before the GIF upload starts, and UploadGif
                    // is called straight from this success callback, not through Dispatcher.
                    thumb.Dispose();
                    UploadGif(sas);
                }, (ex) =>
                {
                    Dispatcher(() =>
                    {
                        this.Failed(ex);
                    });
                });
            };

            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }

        void UploadGif(string sas)
        {
            // The GIF stream stays open until Uploaded or Failed disposes it.
            file = store.OpenFile(Project.ExportedGif, FileMode.Open, FileAccess.Read);

            worker = new BackgroundWorker();

            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                AzureBlobUploader uploader = new AzureBlobUploader(sas);
                uploader.Upload(filename, "image/gif", file, () =>
                {
                    Dispatcher(() =>
                    {
                        this.Uploaded();
                    });
                }, (ex) =>
                {
                    Dispatcher(() =>
                    {
                        this.Failed(ex);
                    });
                });
            };

            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Keeps the full exception text for the error report the user may send, and closes the
        /// files and the store the upload opened.
        /// </summary>
        void Failed(Exception ex)
        {
            if (thumb != null) thumb.Dispose();
            if (file != null) file.Dispose();
            if (store != null) store.Dispose();
            UploadingErrorMessage = ex.ToString();
            Mode = UploadToAzureMode.Error;
            ProgressIndicator(false,"");
        }

        void Uploaded()
        {
            file.Dispose();
            store.Dispose();

            // The link carries the blob name and the GIF size with one decimal, e.g. a size of
            // 2.36 gives s=2.4.
            string longLink = "http://share.example/timelapsepro/?f=" + filename + "&s=" + string.Format("{0:0.0}", Project.ExportedGifSize);

            BitlyShortener shortener = new BitlyShortener();
            // Shortened and Failed are handed to the shortener as its callbacks for the short link
            // and for an error.
            shortener.ShortenLink(longLink, Shortened, Failed);
        }

        void Shortened ( string shortLink )
        {
            Mode = UploadToAzureMode.Confirmation;
            // The short link must be an absolute URI, or the Uri constructor throws here.
            UploadedUri = new Uri(shortLink, UriKind.Absolute);
            ProgressIndicator(false,"");
        }
    }
}
