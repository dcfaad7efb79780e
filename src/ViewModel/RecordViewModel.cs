/*
 * Drives timelapse recording as a small state machine over Paused, Focusing, OnTimer and Saving. A
 * tap or the shutter key goes through StartStop, which starts a focus; the focus completion starts
 * a photo timer and a once-a-second countdown timer. Each photo tick stops the timers, captures an
 * image (refocusing first if the setting asks for it) and saves a thumbnail and a full-size JPEG
 * to isolated storage under the project, and the capture completion restarts the timers unless a
 * stop was requested meanwhile. Camera events arrive off the UI thread and are queued to the
 * dispatcher before they touch state, and each State change refreshes the status text and overlay
 * flags. Messages create and dispose the camera, track page orientation for rotating saved images,
 * and control a timer that sends a message enabling energy-saving mode.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Timelapse2.Helpers;
using Timelapse2.Infra;
using Timelapse2.Messages;
using Timelapse2.Model;
using System.Windows.Media.Imaging;

namespace Timelapse2.ViewModel
{
    public class RecordViewModel : ProjectCentricViewModelBase
    {
        public const string IsCameraInitializedPropertyName = "IsCameraInitialized";
        public const string StatusPropertyName = "Status";
        public const string StatePropertyName = "State";
        public const string IsFocusBracketVisiblePropertyName = "IsFocusBracketVisible";
        public const string FocusBracketMarginPropertyName = "FocusBracketMargin";
        /// <summary>
        /// Offsets that turn a tap point into the focus bracket's top-left margin, so a tap at
        /// (300, 200) gives a margin of (248, 148).
        /// </summary>
        private const int focusXcorrection = -52;
        private const int focusYcorrection = -52;

        public const string IsTimerVisiblePropertyName = "IsTimerVisible";
        public const string IsAdModuleVisiblePropertyName = "IsAdModuleVisible";
        public const string IsTimePickerVisiblePropertyName = "IsTimePickerVisible";
        public const string CountDownPropertyName = "CountDown";
        public const string IntervalInSecondsPropertyName = "IntervalInSeconds";
        /// <summary>
        /// Rotation passed to RotateStream for each saved image; each PageOrientation message
        /// replaces it.
        /// </summary>
        int Angle = 0;
        PhotoCamera camera;
        /// <summary>
        /// The time the next photo is due. The countdown label is computed from it each second, not
        /// read from the photo timer.
        /// </summary>
        DateTime nextPhotoTimerCall;
        private DispatcherTimer photoTimer;
        private DispatcherTimer updateLabelTimer;
        /// <summary>
        /// Created on the first start with a positive energy-saving threshold and reused
        /// afterwards, with the threshold read again on each start.
        /// </summary>
        private DispatcherTimer turnOffPreviewTimer;
        private bool _isCameraInitialized;
        private PageState _state;
        private string _status = "";
        private bool isFocusBracketVisible;
        private Thickness focusBracketMargin = new Thickness();
        /// <summary>
        /// Runs when autofocus completes: after the first focus it starts the timers, and after a
        /// per-shot focus it captures. It is set just before each FocusCamera call.
        /// </summary>
        private Action CameraFocusAction;
        /// <summary>
        /// Marks a start that has no tap position, as from the shutter key; FocusCamera then
        /// focuses without a point and centres the bracket.
        /// </summary>
        public Point EmptyPoint = new Point(-1, -1);
        Point previousFocusPoint = new Point(0, 0);


        public RecordViewModel()
        {
            if (IsInDesignMode)
            {
                Status = "Change interval or tap screen to start";
                IsCameraInitialized = true;
                this.IsTimePickerVisible = true;
                CountDown = "00:00:10";
                Project = new Project() { Interval = 10 };
                IsFocusBracketVisible = true;
                FocusBracketMargin = new Thickness(0);
            }
            else
            {
                // An orientation message affects only the images saved after it arrives.
                Messenger.Default.Register<PageOrientation>(this, orient => Angle = ImageUtilities.ConvertOrientationToAngle(orient));
                Messenger.Default.Register<StartStopRecordingMessage>(this, message => StartStop(message.TapPoint));
                // Lets the page cancel a pending switch to energy-saving mode; only a running
                // timer is stopped.
                Messenger.Default.Register<RecordTurnOffEnergySavingTimer>(this,
                                                                           message =>
                                                                               {
                                                                                   if (turnOffPreviewTimer != null &&
                                                                                       turnOffPreviewTimer.IsEnabled)
                                                                                   {
                                                                                       turnOffPreviewTimer.Stop();
                                                                                   }
                                                                               });
                Messenger.Default.Register<RecordMessage>(this, message =>
                                                                    {
                                                                        
                                                                        switch (message.Action)
                                                                        {
                                                                            case RecordMessage.RecordMessageType.InitializeCamera:
                                                                                // Each camera start resets the page to Paused, so
                                                                                // recording never resumes by itself after the camera
                                                                                // is recreated.
                                                                                State = PageState.Paused;
                                                                                InitializeCamera();
                                                                                break;
                                                                            case RecordMessage.RecordMessageType.CleanUp:
                                                                                // Timers stop first so no photo tick reaches the
                                                                                // camera while it is disposed; focus is cancelled
                                                                                // only once the camera has finished initialising.
                                                                                // Detaching the shutter handler keeps the next
                                                                                // InitializeCamera, which attaches it again, from
                                                                                // adding a second copy.
                                                                                StopTimers();
                                                                                if (IsCameraInitialized)
                                                                                {
                                                                                    camera.CancelFocus();
                                                                                }
                                                                                CameraButtons.ShutterKeyPressed -= CameraButtonPressed;
                                                                                camera.Dispose();
                                                                                break;
                                                                            default:
                                                                                // Any other message action is treated as a
                                                                                // programming error.
                                                                                throw new ArgumentOutOfRangeException("message");
                                                                        }
                                                                    });

                InitializeTimers();
            }
        }
        private string _countDown="";

        /// <summary>
        /// Sets and gets the IsCameraInitialized property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCameraInitialized
        {
            get
            {
                return _isCameraInitialized;
            }
            set
            {
                if (_isCameraInitialized == value)
                {
                    return;
                }

                _isCameraInitialized = value;
                RaisePropertyChanged(IsCameraInitializedPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the Status property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(StatusPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the State property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public PageState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                RaisePropertyChanged(StatePropertyName);
                // Every real state change refreshes the status text and overlay flags through
                // UpdateStatus, while assigning the same value again returns early and skips that
                // refresh.
                UpdateStatus();
            }
        }

        /// <summary>
        /// Sets and gets the IsFocusBracketVisible property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsFocusBracketVisible
        {
            get
            {
                return isFocusBracketVisible;
            }
            set
            {
                if (isFocusBracketVisible == value)
                {
                    return;
                }

                isFocusBracketVisible = value;
                RaisePropertyChanged(IsFocusBracketVisiblePropertyName);
            }
        }

        public Thickness FocusBracketMargin
        {
            get { return focusBracketMargin; }
            set
            {
                if (focusBracketMargin == value)
                {
                    return;
                }

                focusBracketMargin = value;
                RaisePropertyChanged(FocusBracketMarginPropertyName);
            }
        }

        /// <summary>
        /// Set by a stop request while a photo is being saved; ContinueTakingPhotos reads it and
        /// clears it once the capture completes, pausing instead of restarting the timers.
        /// </summary>
        protected bool StopAtNextOpportunity { get; set; }

        /// <summary>
        /// Toggles recording. From Paused it focuses at the tap point (or without one for
        /// EmptyPoint) and, when the threshold is positive, arms the energy-saving timer. While
        /// focusing or counting down it pauses at once, and while saving it only defers the stop
        /// until the capture finishes.
        /// </summary>
        private void StartStop(Point focusPoint)
        {
            switch (State)
            {
                case PageState.Paused:
                    State = PageState.Focusing;
                    previousFocusPoint = focusPoint;
                    CameraFocusAction = CameraFocus_Beginning;
                    FocusCamera();
                    // A threshold of 0 means the energy-saving timer is never armed.
                    if (Locator.Settings.EnergySavingThreshold > 0)
                    {
                        if (turnOffPreviewTimer == null)
                        {
                            turnOffPreviewTimer = new DispatcherTimer();
                            // The handler stops its own timer, so the message is sent only once
                            // per start.
                            turnOffPreviewTimer.Tick += (sender, e) =>
                                                            {
                                                                turnOffPreviewTimer.Stop();
                                                                Messenger.Default.Send(new RecordUpdateEnergySavingMode
                                                                    {
                                                                        Enable = true
                                                                    });
                                                            };
                        }
                        // The interval is read again on every start, so a changed setting applies
                        // to the next recording; a threshold of 30 fires 30 seconds after the
                        // start.
                        turnOffPreviewTimer.Interval = TimeSpan.FromSeconds(Locator.Settings.EnergySavingThreshold);
                        turnOffPreviewTimer.Start();
                    }
                    break;
                case PageState.Focusing:
                case PageState.OnTimer:
                    State = PageState.Paused;
                    // Stops both countdown timers but leaves a focus in progress running; when it
                    // completes, CameraFocus_Beginning finds the Paused state and does not start
                    // the timers.
                    StopTimers();
                    TurnOffPreviewTimer();
                    break;
                case PageState.Saving:
                    // Timers are already stopped while saving, so only the flag is set and the
                    // pause happens in ContinueTakingPhotos.
                    StopAtNextOpportunity = true;
                    TurnOffPreviewTimer();
                    break;
            }
        }

        private void TurnOffPreviewTimer()
        {
            if (turnOffPreviewTimer != null)
            {
                turnOffPreviewTimer.Stop();
            }
        }

        /// <summary>
        /// Places the focus bracket and starts autofocus; the completion comes back through
        /// CameraFocused, which runs CameraFocusAction.
        /// </summary>
        private void FocusCamera()
        {
            if (previousFocusPoint != EmptyPoint && camera.IsFocusAtPointSupported)
            {
                FocusBracketMargin = new Thickness(previousFocusPoint.X + focusXcorrection, previousFocusPoint.Y + focusYcorrection, 0, 0);
                // Tap coordinates are scaled to 0 to 1 against a 640 by 480 frame, and a
                // coordinate outside that range falls back to the centre value 0.5. A tap at (320,
                // 120) gives (0.5, 0.25).
                var focusPointXInVideoFrame = previousFocusPoint.X / 640;
                var focusPointYInVideoFrame = previousFocusPoint.Y / 480;
                if (focusPointXInVideoFrame < 0 || focusPointXInVideoFrame > 1)
                    focusPointXInVideoFrame = 0.5;

                if (focusPointYInVideoFrame < 0 || focusPointYInVideoFrame > 1)
                    focusPointYInVideoFrame = 0.5;

                camera.FocusAtPoint(focusPointXInVideoFrame, focusPointYInVideoFrame);
            }
            else
            {
                // The margin (268, 188) is where the -52 correction places the bracket for a tap
                // at (320, 240), the centre of a 640 by 480 frame.
                FocusBracketMargin = new Thickness(268, 188, 0, 0);
                camera.Focus();
            }

            IsFocusBracketVisible = true;
        }

        public bool IsTimerVisible
        {
            get
            {
                return _isTimerVisible;
            }
            set
            {
                if (_isTimerVisible == value)
                {
                    return;
                }

                _isTimerVisible = value;
                RaisePropertyChanged(IsTimerVisiblePropertyName);
            }
        }


        /// <summary>
        /// Buttons should be hidden when ad is visible to not interfere ad closing.
        /// </summary>
        public bool IsAdModuleVisible
        {
            get
            {
                return _isAdModuleVisible;
            }
            set
            {
                if (_isAdModuleVisible == value)
                {
                    return;
                }

                _isAdModuleVisible = value;
                RaisePropertyChanged(IsAdModuleVisiblePropertyName);
            }
        }

        private bool _isTimerVisible;
        private bool _isAdModuleVisible;
        private bool _isTimePickerVisible;

        public bool IsTimePickerVisible
        {
            get
            {
                return _isTimePickerVisible;
            }
            set
            {
                if (_isTimePickerVisible == value)
                {
                    return;
                }

                _isTimePickerVisible = value;
                RaisePropertyChanged(IsTimePickerVisiblePropertyName);
            }
        }

        public string CountDown
        {
            get
            {
                return _countDown;
            }
            set
            {
                if (_countDown == value)
                {
                    return;
                }

                _countDown = value;
                RaisePropertyChanged(CountDownPropertyName);
            }
        }


        /// <summary>
        /// int.MinValue means the value has not yet been read from settings; the getter loads it
        /// lazily while no project is set, and the setter overwrites it.
        /// </summary>
        private int DefaultInterval = int.MinValue;

        /// <summary>
        /// With a project, the project's interval is used; without one, the default from settings
        /// is used. The setter turns 0 into 1 second, so a picked 00:00:00 records every second,
        /// and drops fractions through the int cast, so 2.9 s becomes 2. It then copies the value
        /// into the current project.
        /// </summary>
        public TimeSpan IntervalInSeconds
        {
            get
            {
                int seconds;
                if (Project == null)
                {
                    if (DefaultInterval == int.MinValue)
                    {
                        DefaultInterval = (int) Locator.Settings.DefaultInterval.TotalSeconds;
                    }
                    seconds = DefaultInterval;
                }
                else
                {
                    seconds = Project.Interval;
                }
                return TimeSpan.FromSeconds(seconds);
            }
            set
            {
                DefaultInterval = (int) value.TotalSeconds;
                if (DefaultInterval == 0)
                {
                    DefaultInterval = 1;
                }
                if (Project != null && Project.Interval != DefaultInterval)
                {
                    Project.Interval = DefaultInterval;
                }
                RaisePropertyChanged(IntervalInSecondsPropertyName);
            }
        }

        /// <summary>
        /// Called on the first photo tick when no project exists, so a project is created only once
        /// a photo is taken. DefaultInterval is already loaded here because StartTimers read
        /// IntervalInSeconds while Project was null.
        /// </summary>
        private void CreateNewProject()
        {
            var newProject = new Project() { Interval = DefaultInterval };
            Locator.Service.AddNewProject(newProject);
            Project = newProject;
        }

        /// <summary>
        /// Creates the camera and wires its events. IsCameraInitialized stays false until the
        /// Initialized handler runs on the UI thread, and the camera is handed to the view in an
        /// UpdateVideoBrush message.
        /// </summary>
        private void InitializeCamera()
        {
            IsCameraInitialized = false;

            camera = new PhotoCamera();
            camera.Initialized += CameraInitialized;
            camera.AutoFocusCompleted += CameraFocused;
            camera.CaptureImageAvailable += CameraImageAvailable;
            // The capture completion is queued to the UI thread, where ContinueTakingPhotos either
            // pauses or starts the next countdown.
            camera.CaptureCompleted +=
                (sender, e) => Deployment.Current.Dispatcher.BeginInvoke(() => ContinueTakingPhotos());
            CameraButtons.ShutterKeyPressed += CameraButtonPressed;
            Messenger.Default.Send(new UpdateVideoBrush { Camera = camera });
        }

        private void CameraButtonPressed(object sender, EventArgs e)
        {
            StartStop(EmptyPoint);
        }

        /// <summary>
        /// The camera raises this off the UI thread, so the resolution, status and flash are set
        /// through the dispatcher, and IsCameraInitialized becomes true only after the resolution
        /// is set and the status updated.
        /// </summary>
        private void CameraInitialized(object sender, CameraOperationCompletedEventArgs cameraOperationCompletedEventArgs)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                          {
                                                              SetCameraResolution();
                                                              UpdateStatus();
                                                              IsCameraInitialized = true;
                                                              camera.FlashMode = Microsoft.Devices.FlashMode.Off;
                                                          });
        }

        private void SetCameraResolution()
        {
            camera.Resolution = Locator.Settings.Resolution;
        }

        /// <summary>
        /// Handles completion of the first focus after a start: it hides the bracket and begins the
        /// countdown.
        /// </summary>
        private void CameraFocus_Beginning()
        {
            IsFocusBracketVisible = false;
            // A stop tapped while focusing has already paused the recording.
            if (State == PageState.Focusing)
            {
                StartTimers();
            }
        }

        /// <summary>
        /// Handles completion of a per-shot focus, so the photo is taken only after focusing
        /// finishes.
        /// </summary>
        private void CameraFocus_BeforeEachShot()
        {
            IsFocusBracketVisible = false;
            camera.CaptureImage();
        }

        private void CameraFocused(object sender, CameraOperationCompletedEventArgs e)
        {
            // Runs whichever action was set before this focus began.
            Deployment.Current.Dispatcher.BeginInvoke(() => CameraFocusAction.Invoke());
        }

        /// <summary>
        /// The stream is handled on the UI thread because SavePhoto builds BitmapImage and
        /// WriteableBitmap objects from it.
        /// </summary>
        private void CameraImageAvailable(object sender, ContentReadyEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => SavePhoto(e.ImageStream));
        }

        /// <summary>
        /// Rotates the captured stream by Angle and decodes it once, then adds a photo record and
        /// writes two JPEGs named from the photo ID under a folder named from the project ID: a 640
        /// by 480 thumbnail and one at the configured resolution. ImagesSaved is set only after
        /// both writes, and then the changes are submitted.
        /// </summary>
        private void SavePhoto(Stream e)
        {
            var source = new BitmapImage();
            // With no create options the bitmap is decoded at once rather than delayed, so
            // WriteableBitmap can read its pixels right after SetSource.
            source.CreateOptions = BitmapCreateOptions.None;
            source.SetSource(ImageUtilities.RotateStream(e, Angle));
            var path = Project.ProjectID.ToString();

            var photo = Locator.Service.AddNewPhoto(Project);
            var size = Locator.Settings.Resolution;
            photo.OriginalWidth = (int)size.Width;
            photo.OriginalHeight = (int)size.Height;
            // Project 7 and photo 42 give paths such as 7\42_t.jpg and 7\42_o.jpg.
            photo.Thumbnail = System.IO.Path.Combine(path,  photo.PhotoID+"_t.jpg");
            photo.Original = System.IO.Path.Combine(path, photo.PhotoID + "_o.jpg");

            SavePhotoImage(photo.Thumbnail, source, 640, 480);
            SavePhotoImage(photo.Original, source, photo.OriginalWidth, photo.OriginalHeight);

            photo.ImagesSaved = true;

            Locator.Service.SubmitChanges();
        }

        /// <summary>
        /// Creates the project folder on first use and overwrites any file of the same name
        /// (FileMode.Create); SaveJpeg scales the bitmap to the given size at quality 90.
        /// </summary>
        private static void SavePhotoImage(string filename, BitmapImage bmpImage, int width, int height)
        {
            var path = System.IO.Path.GetDirectoryName(filename);
            using (var userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication()) 
            {
                if(!userStoreForApplication.DirectoryExists(path))
                {
                    userStoreForApplication.CreateDirectory(path);
                }
                using (var fileStream = userStoreForApplication.OpenFile(filename, FileMode.Create, FileAccess.Write))
                {
                    var wb = new WriteableBitmap(bmpImage);
                    wb.SaveJpeg(fileStream, width, height, 0, 90);
                }
            }
        }

        /// <summary>
        /// Runs after each capture completes. A stop requested during saving pauses here and clears
        /// the flag. Otherwise the next interval is counted from now, so the gap between photos is
        /// the interval plus the focus and capture time.
        /// </summary>
        private void ContinueTakingPhotos()
        {
            if (StopAtNextOpportunity)
            {
                State = PageState.Paused;
                StopTimers();
                StopAtNextOpportunity = false;
            }
            else
            {
                StartTimers();
            }
        }

        /// <summary>
        /// Maps each state to the status text and to the visibility of the time picker, countdown
        /// and ad area; Focusing leaves the ad flag as it was.
        /// </summary>
        private void UpdateStatus()
        {
            switch (State)
            {
                case PageState.Paused:
                    Status = " ";
                    IsTimePickerVisible = true;
                    IsTimerVisible = false;
                    IsAdModuleVisible = false;
                    break;
                case PageState.Focusing:
                    Status = "Focusing";
                    IsTimePickerVisible = false;
                    IsTimerVisible = false;
                    break;
                case PageState.OnTimer:
                    Status = "Counting down";
                    IsTimePickerVisible = false;
                    IsTimerVisible = true;
                    IsAdModuleVisible = true;
                    break;
                case PageState.Saving:
                    // Project is set here because PhotoTimerCallback creates it before SavePhoto
                    // switches to Saving; with 4 photos stored the text reads "Saving photo #5".
                    Status = "Saving photo #" + (Project.PhotosCount + 1);
                    IsTimePickerVisible = false;
                    IsTimerVisible = false;
                    IsAdModuleVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Stops the timers so no tick fires during a capture, enters Saving, then captures at once
        /// or refocuses first, depending on the focus setting. Either way the capture completion
        /// leads to ContinueTakingPhotos.
        /// </summary>
        private void SavePhoto()
        {
            StopTimers();
            State = PageState.Saving;
            switch (Locator.Settings.FocusBehavior)
            {
                case FocusBehavior.OnStart:
                    camera.CaptureImage();
                    break;
                case FocusBehavior.BeforeEachShot:
                    CameraFocusAction = CameraFocus_BeforeEachShot;
                    FocusCamera();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void PhotoTimerCallback(object sender, EventArgs e)
        {
            if (Project == null)
            {
                CreateNewProject();
            }
            SavePhoto();
        }

        private void SetNextTimerCall()
        {
            // Counts whole seconds only, matching the seconds the getter produces for the photo
            // timer's interval.
            nextPhotoTimerCall = DateTime.Now.AddSeconds((int)IntervalInSeconds.TotalSeconds);
        }

        /// <summary>
        /// Restarts both timers from now: the photo timer fires after the interval, and SavePhoto
        /// stops it, while the label timer refreshes the countdown every second. The countdown is
        /// computed before the state switch, so the label is current when it becomes visible.
        /// </summary>
        private void StartTimers()
        {
            photoTimer.Interval = IntervalInSeconds;
            updateLabelTimer.Interval = TimeSpan.FromSeconds(1);
            SetNextTimerCall();
            UpdateCountDown();
            State = PageState.OnTimer;
            photoTimer.Start();
            updateLabelTimer.Start();

            return;
        }

        private void StopTimers()
        {
            photoTimer.Stop();
            updateLabelTimer.Stop();
        }

        private void InitializeTimers()
        {
            updateLabelTimer = new DispatcherTimer();
            updateLabelTimer.Tick += (sender, e) => UpdateCountDown();

            photoTimer = new DispatcherTimer();
            photoTimer.Tick += PhotoTimerCallback;
        }

        private void UpdateCountDown()
        {
            // Rounds the remaining time to whole seconds, so 9.6 s left shows as 00:00:10.
            var time = TimeSpan.FromSeconds(Math.Round((nextPhotoTimerCall - DateTime.Now).TotalSeconds));
            CountDown = time.ToString();
        }
    }
}
