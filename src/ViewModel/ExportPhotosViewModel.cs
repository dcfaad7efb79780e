/*
 * Saves a project's photos to the phone's media library on a BackgroundWorker while exposing
 * bindable progress, status and filename properties. RefreshExportPageMessage resets the page and
 * proposes a filename from the project ID, StartCommand runs Start, and CleanUpExportPageMessage
 * cancels a running worker and drops it. Cancellation is checked once per photo, so a cleanup
 * message stops the export between photos, not during a save. Progress updates go through the UI
 * dispatcher, while the completion handler sets the final status.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using System.Windows;
using Timelapse2.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;

namespace Timelapse2.ViewModel
{
    public class ExportPhotosViewModel : ProjectCentricViewModelBase
    {
        public const string IsSavingPropertyName = "IsSaving";
        public const string IsSavedPropertyName = "IsSaved";
        public const string IsErrorPropertyName = "IsError";
        public const string FilenamePropertyName = "Filename";
        public const string PhotoCurrentPropertyName = "PhotoCurrent";
        public const string PhotosTotalPropertyName = "PhotosTotal";
        public const string SavingMessagePropertyName = "SavingMessage";

        private BackgroundWorker worker;

        bool _isSaving;
        public bool IsSaving
        {
            get { return _isSaving; }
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

        bool _isSaved;
        public bool IsSaved
        {
            get { return _isSaved; }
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

        bool _isError;
        public bool IsError
        {
            get { return _isError; }
            set
            {
                if (_isError == value) return;
                _isError = value;
                RaisePropertyChanged(IsErrorPropertyName);
            }
        }

        string _filename = "";
        public string Filename
        {
            get { return _filename; }
            set
            {
                if (_filename == value) return;
                _filename = value;
                RaisePropertyChanged(FilenamePropertyName);
            }
        }

        int _photoCurrent = 0;
        public int PhotoCurrent
        {
            get { return _photoCurrent; }
            set
            {
                if (_photoCurrent == value) return;
                _photoCurrent = value;
                RaisePropertyChanged(PhotoCurrentPropertyName);
            }
        }

        /// <summary>
        /// Starts at 100 and is replaced by the project's photo count each time Start runs.
        /// </summary>
        int _photosTotal = 100;
        public int PhotosTotal
        {
            get { return _photosTotal; }
            set
            {
                if (_photosTotal == value) return;
                _photosTotal = value;
                RaisePropertyChanged(PhotosTotalPropertyName);
            }
        }

        string _savingMessage = "";
        public string SavingMessage
        {
            get { return _savingMessage; }
            set
            {
                if (_savingMessage == value) return;
                _savingMessage = value;
                RaisePropertyChanged(SavingMessagePropertyName);
            }
        }

        public ExportPhotosViewModel()
        {
            // Design mode gets sample values and skips the command and message registrations.
            if (IsInDesignMode)
            {
                IsSaving = false;
                Filename = "timelapse5";
                SavingMessage = "Saving timelapse5-0001.jpg";
            }
            else
            {
                StartCommand = new RelayCommand(Start);

                Messenger.Default.Register<RefreshExportPageMessage>(this, m => {
                    UsageStats.Save();
                    // Logs a save usage event each time the page is refreshed, not when an export
                    // finishes.
                    Filename = "timelapse" + Project.ProjectID;
                    IsSaving = false;
                    IsSaved = false;
                });

                Messenger.Default.Register<CleanUpExportPageMessage>(this, m => {
                    // CancelAsync only sets a flag; the DoWork loop sees it before the next photo
                    // and ends with args.Cancel set.
                    if (worker != null && worker.IsBusy)
                    {
                        worker.CancelAsync();
                    }
                    worker = null;
                });

            }
        }

        public ICommand StartCommand { get; set; }

        void Start()
        {
            PhotoCurrent = 0;
            // PhotosTotal counts every photo, but only photos with ImagesSaved are written, so
            // PhotoCurrent may stop below PhotosTotal.
            PhotosTotal = Project.PhotosCount;
            IsSaving = true;
            // Sanitized once here and captured by the worker, so edits to Filename after the start
            // do not change the saved names.
            string filename = Utilities.SanitizeFilename(Filename);

            // start async worker
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += (sender, args) => {
                int progress = 0;
                using MediaLibrary library = new MediaLibrary();
                BackgroundWorker bw = sender as BackgroundWorker;

                foreach (var photo in Project.Photos)
                {
                    if (bw.CancellationPending)
                    {
                        args.Cancel = true;
                        return;
                    }

                    if (photo.ImagesSaved)
                    {
                        // progress counts only saved photos, so names stay contiguous: with
                        // filename timelapse5, the third saved photo becomes timelapse5-0002.jpg
                        // and shows as PhotoCurrent 3.
                        string saveFilename = filename + "-" + progress.ToString("D4") + ".jpg";
                        // Bound properties must change on the UI thread; the lambda reads a copy
                        // of progress, as the loop moves on before it runs.
                        int current = progress;
                        Deployment.Current.Dispatcher.BeginInvoke(() => {
                            PhotoCurrent = current + 1;
                            SavingMessage = "Saving " + saveFilename;
                        });

                        // Under a trial license the thumbnail is exported instead of the original
                        // image.
                        string file = Infra.Locator.TrialManager.IsTrial ? photo.Thumbnail : photo.Original;
                        library.SavePicture(saveFilename, ImageUtilities.ReadFile(file, null));

                        progress++;
                    }
                }
            };
            // BackgroundWorker raises this on the thread that called RunWorkerAsync, here the UI
            // thread running StartCommand, so properties are set directly.
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args) {
                // A cancelled export returns without touching IsSaving, IsSaved or SavingMessage.
                if (args.Cancelled) return;
                // An exception thrown in DoWork, e.g. from SavePicture or ReadFile, arrives here
                // as args.Error.
                if (args.Error == null)
                {
                    SavingMessage = "Done!";
                    IsSaved = true;
                }
                else
                {
                    SavingMessage = "We are sorry, something went wrong.";
                    IsError = true;
                    ((BackgroundWorker)sender).CancelAsync();
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
