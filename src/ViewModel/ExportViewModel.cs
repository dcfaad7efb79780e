/*
 * View model for exporting a project's photos into the phone's media library. The refresh message
 * sets the default filename and clears the flags. StartCommand then runs Start, which copies every
 * photo with saved images on a BackgroundWorker. Progress is pushed back to the UI thread through
 * the dispatcher, and the completion handler sets either IsSaved or IsError. Project must be
 * assigned before the refresh message arrives and before Start runs, because both read it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Timelapse2.Helpers;
using Timelapse2.Infra;
using Timelapse2.Model;

namespace Timelapse2.ViewModel
{
    public class ExportViewModel : ViewModelBase
    {
        /// <summary>
        /// The <see cref="Project" /> property's name.
        /// </summary>
        public const string ProjectPropertyName = "Project";

        /// <summary>
        /// The <see cref="IsSaving" /> property's name.
        /// </summary>
        public const string IsSavingPropertyName = "IsSaving";

        /// <summary>
        /// The <see cref="IsSaved" /> property's name.
        /// </summary>
        public const string IsSavedPropertyName = "IsSaved";

        /// <summary>
        /// The <see cref="IsError" /> property's name.
        /// </summary>
        public const string IsErrorPropertyName = "IsError";

        /// <summary>
        /// The <see cref="Filename" /> property's name.
        /// </summary>
        public const string FilenamePropertyName = "Filename";

        /// <summary>
        /// The <see cref="PhotoCurrent" /> property's name.
        /// </summary>
        public const string PhotoCurrentPropertyName = "PhotoCurrent";

        /// <summary>
        /// The <see cref="PhotosTotal" /> property's name.
        /// </summary>
        public const string PhotosTotalPropertyName = "PhotosTotal";

        /// <summary>
        /// The <see cref="SavingMessage" /> property's name.
        /// </summary>
        public const string SavingMessagePropertyName = "SavingMessage";

        private Project _project;
        
        private bool _isSaving = false;

        private bool _isSaved = false;
        private bool _isError = false;

        private string _filename = "";
        private int _photoCurrent = 0;
        /// <summary>
        /// Start overwrites this with Project.PhotosCount before any progress is reported.
        /// </summary>
        private int _photosTotal = 100;
        private string _savingMessage = "";

        /// <summary>
        /// Initializes a new instance of the ExportViewModel class.
        /// </summary>
        public ExportViewModel()
        {
            // In the designer no command is created and no message is registered, so StartCommand
            // stays null there.
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                IsSaving = false;
                Filename = "timelapse5";
                SavingMessage = "Saving timelapse5-0001.jpg";
            }
            else
            {
                StartCommand = new RelayCommand(Start);

                // Handles the message sent when the export page is shown. The default name comes
                // from the project id: for example, ProjectID 5 gives "timelapse5".
                Messenger.Default.Register<RefreshExportPage>(this, (m) =>
                    {
                        UsageStats.Save();
                        Filename = "timelapse" + Project.ProjectID;
                        IsSaving = false;
                        IsSaved = false;
                    });
            }
    }

        public ICommand StartCommand
        { get; set; }

        /// <summary>
        /// Gets or sets the Project property.
        /// </summary>
        public Project Project
        {
            get
            {
                return _project;
            }

            set
            {
                // Returning early on an equal value avoids redundant change notifications. The
                // other setters below follow the same pattern. For Project this compares
                // references, and for the strings it compares values.
                if (_project == value)
                {
                    return;
                }

                _project = value;
                RaisePropertyChanged(ProjectPropertyName);
            }
        }

        public bool IsSaving
        {
            get
            {
                return _isSaving;
            }

            set
            {
                if (_isSaving == value)
                {
                    return;
                }

                _isSaving = value;
                RaisePropertyChanged(IsSavingPropertyName);
            }
        }


        public bool IsSaved
        {
            get
            {
                return _isSaved;
            }

            set
            {
                if (_isSaved == value)
                {
                    return;
                }

                _isSaved = value;
                RaisePropertyChanged(IsSavedPropertyName);
            }
        }


        public bool IsError
        {
            get
            {
                return _isError;
            }

            set
            {
                if (_isError == value)
                {
                    return;
                }

                _isError = value;
                RaisePropertyChanged(IsErrorPropertyName);
            }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }

            set
            {
                if (_filename == value)
                {
                    return;
                }

                _filename = value;
                RaisePropertyChanged(FilenamePropertyName);
            }
        }

        /// <summary>
        /// This is a one-based count of the photo being written. It is only set from dispatcher
        /// callbacks queued by the worker.
        /// </summary>
        public int PhotoCurrent
        {
            get
            {
                return _photoCurrent;
            }

            set
            {
                if (_photoCurrent == value)
                {
                    return;
                }

                _photoCurrent = value;
                RaisePropertyChanged(PhotoCurrentPropertyName);
            }
        }

        /// <summary>
        /// This counts all photos, but only photos with ImagesSaved are written. So PhotoCurrent
        /// can end below this value.
        /// </summary>
        public int PhotosTotal
        {
            get
            {
                return _photosTotal;
            }

            set
            {
                if (_photosTotal == value)
                {
                    return;
                }

                _photosTotal = value;
                RaisePropertyChanged(PhotosTotalPropertyName);
            }
        }

        public string SavingMessage
        {
            get
            {
                return _savingMessage;
            }

            set
            {
                if (_savingMessage == value)
                {
                    return;
                }

                _savingMessage = value;
                RaisePropertyChanged(SavingMessagePropertyName);
            }
        }

        /// <summary>
        /// Start resets the progress, flags the export as running and returns at once. The photos
        /// are then written on a background thread.
        /// </summary>
        private void Start()
        {
            PhotoCurrent = 0;
            PhotosTotal = Project.PhotosCount;
            IsSaving = true;


            // The name is sanitized once, on the calling thread, and captured by the worker.
            // Editing Filename during an export does not change the names already being written.
            var filename = Utilities.SanitizeFilename(Filename);

            var worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += (sender, args) =>
            {
                // The counter only advances for written photos, so the numbering has no gaps. For
                // example, if only the first and third photos have saved images, they become -0000
                // and -0001.
                var filecounter = 0;
                // The library is disposed when DoWork ends, including when a save throws.
                using var library = new MediaLibrary();

                foreach (Photo photo in this.Project.Photos)
                {
                    if (photo.ImagesSaved)
                    {
                        // D4 pads the counter to four digits. For example, counter 7 with filename
                        // "trip" gives "trip-0007.jpg". From 10000 upward the number simply grows
                        // wider.
                        string photoname = filename + "-" + filecounter.ToString("D4") + ".jpg";
                        // The loop runs on the worker thread, so bound properties are set through
                        // the UI dispatcher. The queued call reads a copy of filecounter, as the
                        // increment below may happen before it runs.
                        var current = filecounter;
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            PhotoCurrent = current + 1;

                            SavingMessage = "Saving " + photoname;

                        });

                        // In trial mode the thumbnail is exported instead of the original image.
                        var filenameToWrite = Locator.TrialManager.IsTrial ? photo.Thumbnail : photo.Original;
                        // If this throws, the loop stops. BackgroundWorker then reports the
                        // exception through args.Error in the completion handler, so photos saved
                        // before the failure stay in the library.
                        library.SavePicture(photoname, ImageUtilities.ReadFile(filenameToWrite, null));
                        filecounter++;
                    }
                }
            };
            
            // These assignments are not dispatched. BackgroundWorker raises this event through the
            // synchronization context captured by RunWorkerAsync, which here is the UI thread that
            // ran the command.
            worker.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error == null)
                {
                    SavingMessage = "Done!";
                    IsSaved = true;
                }
                else
                {
                    SavingMessage = "We are sorry, something went wrong.";
                    IsError = true;
                    worker.CancelAsync();
                }
            };

            worker.RunWorkerAsync();
        }
    }
}
