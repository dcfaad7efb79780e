/*
 * Backs the page that shows one opened project: a preview image, a photo count label, and commands
 * that hand the project to the record or play view model before navigating there. The image and
 * the label are built lazily from Project and then cached, and a refresh message clears both so
 * they are rebuilt for the current project. A delete message runs the deletion on a background
 * worker while a progress indicator shows. On success it clears Project and sends the message that
 * starts the DeletionCompleted animation.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Timelapse2.Messages;
using System;
using System.Linq;
using Timelapse2.Infra;
using Timelapse2.Helpers;
using System.ComponentModel;
using System.Windows;
using Microsoft.Phone.Shell;

namespace Timelapse2.ViewModel
{
    public class OpenViewModel : ProjectCentricViewModelBase
    {
        #region Constructor, deconstructor

        /// <summary>
        /// Initializes a new instance of the OpenViewModel class.
        /// </summary>
        public OpenViewModel()
        {
            if (IsInDesignMode)
            {
                // Load a smaller version of the image just to make this feasible
                Image = new BitmapImage(new Uri("/Images/sample.jpg", UriKind.Relative));
                // Design mode has no Project, so the label is preset here to keep its getter from
                // reading Project.
                PhotoCountLabel = "15 photos";
            }

            // Setup "Record" button
            RecordCommand = new RelayCommand(() =>
            {
                // The project is handed over before the navigation message is sent, so the Record
                // view model already holds it when navigation starts.
                ViewModelLocator.RecordStatic.Project = Project;
                Messenger.Default.Send(new GoToPageMessage( "/Record.xaml"));
            });

            // Setup "Playback" button
            PlayCommand = new RelayCommand(() =>
            {
                ViewModelLocator.PlayStatic.Project = Project;
                Messenger.Default.Send(new GoToPageMessage("/Play.xaml"));
            });

            // Setting the cached values to null raises PropertyChanged, so bindings read Image and
            // PhotoCountLabel again and their getters rebuild them from the current Project.
            Messenger.Default.Register<RefreshOpenedProject.RefreshOpenedProjectPage>(this,
                (o) =>
                {
                    IsDeleting = false;
                    UsageStats.Open();

                    PhotoCountLabel = null;
                    Image = null;
                });

            Messenger.Default.Register<DeleteOpenedProject>(this, (o) =>
            {
                IsDeleting = true;
                Messenger.Default.Send(new ToggleProgressIndicatorMessage() { OptionalText = "Deleting...", ShowProgress = true });

                // DeleteProject runs on a worker thread so the UI thread stays free. The completed
                // handler is dispatched back to the UI thread because it changes bound properties
                // and shows a message box.
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, args) => // Delete 
                {
                    Locator.Service.DeleteProject(Project);
                };

                bw.RunWorkerCompleted += (sender, args) =>
                {
                    Dispatcher(() =>
                    {
                        // On error, Project keeps its value and IsDeleting stays true; only the
                        // message box is shown.
                        if (args.Error != null)
                        {
                            MessageBox.Show("We are sorry, but an error occurred during deletion process. Please restart this app and try again.");
                        }
                        else
                        {
                            // Clearing Project raises its change notification, so bindings let go
                            // of the deleted project.
                            Project = null;

                            IsDeleting = false;
                            Messenger.Default.Send(new ToggleProgressIndicatorMessage() { ShowProgress = false });

                            Messenger.Default.Send(new StartAnimationMessage("DeletionCompleted"));
                        }
                    });
                };

                bw.RunWorkerAsync();
            });
  
        }

        #endregion

        #region Properties

        public ICommand PlayCommand { get; internal set; }
        public ICommand RecordCommand { get; internal set; }

        private BitmapSource _image;
        public BitmapSource Image
        {
            get
            {
                if (_image == null)
                {
                    // Requires Project to hold at least one photo, because First throws on an
                    // empty list, unlike Project.Thumbnail, which uses FirstOrDefault.
                    var firstPhoto = Project.Photos.First();

                    // Create new image source for both play (full size) and record previews
                    // (to avoid problems with event handling among them)
                    _image = new BitmapImage();
                    // A thumbnail that cannot be read leaves the image empty.
                    var thumbnail = ImageUtilities.ReadFile(firstPhoto.Thumbnail);
                    if (thumbnail != null)
                    {
                        _image.SetSource(thumbnail);
                    }
                }

                return _image;
            }
            set
            {
                // Setting the same instance again raises no event, and setting null lets the
                // getter rebuild the image on the next read.
                if (_image == value)
                {
                    return;
                }

                _image = value;
                RaisePropertyChanged(ImagePropertyName);
            }
        }

        public const string ImagePropertyName = "Image";

        private string _photoCountLabel;

        public string PhotoCountLabel
        {
            get 
            {
                if (_photoCountLabel == null)
                {
                    // A PhotosCount of 15 gives "15 photos", 0 gives "0 photos" and 1 gives "1
                    // photo"; PhotosCount counts only photos whose images were saved.
                    _photoCountLabel = Project.PhotosCount != 1 ? "" + Project.PhotosCount + " photos" : "1 photo";
                }

                return _photoCountLabel;
            }
            set
            {
                if (_photoCountLabel == value)
                {
                    return;
                }

                _photoCountLabel = value;
                RaisePropertyChanged(PhotoCountLabelPropertyName);
            }
        }

        public const string PhotoCountLabelPropertyName = "PhotoCountLabel";

        private bool _isDeleting;
        public bool IsDeleting
        {
            get { return _isDeleting; }
            set
            {
                if (_isDeleting == value) return;

                _isDeleting = value;
                RaisePropertyChanged(IsDeletingPropertyName);
            }
        }

        public const string IsDeletingPropertyName = "IsDeleting";

        #endregion

    }
}
