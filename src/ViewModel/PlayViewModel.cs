/*
 * Plays a project's photos back as a flip-book. An Initialize message starts a background worker
 * that reads each photo's thumbnail into a memory stream; when it ends, the view leaves the
 * buffering state and shows the first frame and the play controls. Playback runs a DispatcherTimer
 * that shows one frame per tick from the shared stream list and stops at the last one. The next
 * and previous commands step the same index, and every frame change goes through SyncCurrentFrame,
 * which also maps the position onto a 0 to 640 progress value. A Cleanup message empties the list,
 * cancels a busy worker and stops playback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Helpers;
using Timelapse2.Messages;

namespace Timelapse2.ViewModel
{
    public class PlayViewModel : ProjectCentricViewModelBase
    {
        public const string ImagePropertyName = "Image";
        public const string IsPlayingPropertyName = "IsPlaying";
        public const string IsBufferingPropertyName = "IsBuffering";

        public PlayViewModel()
        {
            PlayCommand = new RelayCommand(StartPlaying);
            StopCommand = new RelayCommand(StopPlaying);
            // Stepping stops at the last frame, and the current frame is shown again even when the
            // index did not move.
            NextFrameCommand = new RelayCommand(
                    () =>
                        {
                            if (CurrentFrame + 1 < buffer.Count)
                            {
                                CurrentFrame++;
                            }
                            SyncCurrentFrame();
                        });
            // Stepping stops at frame 0, and like the next command it shows the frame again even
            // when already at the start.
            PrevFrameCommand = new RelayCommand(() =>
                                                    {
                                                        if (CurrentFrame > 0)
                                                        {
                                                            CurrentFrame--;
                                                        }
                                                        SyncCurrentFrame();
                                                    });

            Messenger.Default.Register<PlayMessage>(this,
                                                    m =>
                                                        {
                                                            switch (m.Content)
                                                            {
                                                                case PlayAction.Initialize:
                                                                    Initialize();
                                                                    break;
                                                                case PlayAction.Cleanup:
                                                                    // The list is cleared before the worker is
                                                                    // cancelled. A worker still running fills its own
                                                                    // list, which it hands over only when it was not
                                                                    // cancelled.
                                                                    buffer.Clear();
                                                                    if (bufferingWorker != null && bufferingWorker.IsBusy)
                                                                    {
                                                                        bufferingWorker.CancelAsync();
                                                                    }
                                                                    StopPlaying();
                                                                    break;
                                                            }
                                                        });


            // In the designer a sample image and frame count are set so the page can be previewed;
            // at run time the view starts in the buffering state until preloading completes.
            if (IsInDesignMode)
            {
                IsBuffering = false;
                PreloadedFrames = 20;
                Image = new BitmapImage(new Uri("/Images/sample.jpg", UriKind.Relative));
            }
            else
            {
                IsBuffering = true;
            }
        }

        /// <summary>
        /// Index into buffer of the frame shown or about to be shown; the commands keep it within 0
        /// to Count - 1, and it resets to 0 on Initialize, on preload completion and on replay from
        /// the end.
        /// </summary>
        int CurrentFrame = 0;
        /// <summary>
        /// Holds the encoded thumbnail streams, not decoded bitmaps. It is replaced by the list
        /// PreloadBuffer fills once that is complete.
        /// </summary>
        private List<System.IO.MemoryStream> buffer = new List<System.IO.MemoryStream>();
        /// <summary>
        /// Created on the first play and reused afterwards; ChangeFrame is its tick handler.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Holds the worker from the latest Initialize, since each Initialize creates a new one;
        /// Cleanup cancels it only while it is busy.
        /// </summary>
        private BackgroundWorker bufferingWorker;
        public ICommand NextFrameCommand { get; internal set; }

        public ICommand PlayCommand { get; internal set; }

        public ICommand PrevFrameCommand { get; internal set; }

        public ICommand StopCommand { get; internal set; }

        private BitmapImage _image;

        /// <summary>
        /// Sets and gets the Image property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image == value)
                {
                    return;
                }

                _image = value;
                RaisePropertyChanged(ImagePropertyName);
            }
        }

        private bool _isPlaying;

        /// <summary>
        /// Sets and gets the IsPlaying property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                if (_isPlaying == value)
                {
                    return;
                }

                _isPlaying = value;
                RaisePropertyChanged(IsPlayingPropertyName);
            }
        }

        private bool _isBufferring;

        /// <summary>
        /// Sets and gets the IsBuffering property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsBuffering
        {
            get
            {
                return _isBufferring;
            }
            set
            {
                if (_isBufferring == value)
                {
                    return;
                }

                _isBufferring = value;
                RaisePropertyChanged(IsBufferingPropertyName);
            }
        }

        private void Initialize()
        {
            UsageStats.Play();

            IsBuffering = true;
            // The frame and the preloaded count reset before buffering starts, so playback after a
            // reload begins at the start.
            CurrentFrame = 0;
            PreloadedFrames = 0;
            // BackgroundWorker raises RunWorkerCompleted whether or not it was cancelled, so
            // PreloadCompleted also runs after a Cleanup that cancelled it.
            bufferingWorker = new BackgroundWorker();
            bufferingWorker.WorkerSupportsCancellation = true;
            bufferingWorker.DoWork += PreloadBuffer;
            bufferingWorker.RunWorkerCompleted += (a, b) => PreloadCompleted();
            bufferingWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles a timer that was never created, so Cleanup can call it before any playback.
        /// </summary>
        private void StopPlaying()
        {
            if (timer != null)
            {
                timer.Stop();
            }
            IsPlaying = false;
        }

        private void StartPlaying()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                // With a zero interval there is no fixed frame rate; frames advance as fast as the
                // dispatcher handles ticks and decodes each stream.
                timer.Interval = TimeSpan.FromSeconds(0);
                timer.Tick += ChangeFrame;
            }
            // Play on the last frame restarts from the beginning: with 10 frames and CurrentFrame
            // 9, 9 + 1 equals 10 and the index resets to 0. With an empty list 0 + 1 never equals
            // 0, so nothing resets.
            if (CurrentFrame + 1 == buffer.Count)
            {
                CurrentFrame = 0;
            }
            timer.Start();
            IsPlaying = true;
        }

        /// <summary>
        /// Shows the current frame first and then advances, so each tick displays the frame it
        /// finds. With 3 frames the ticks show 0, 1 and 2, and the third tick stops playback with
        /// CurrentFrame left at 2 and asks the view to show the play controls.
        /// </summary>
        private void ChangeFrame(object sender, EventArgs e)
        {
            if (CurrentFrame + 1 < buffer.Count)
            {
                SyncCurrentFrame();
                CurrentFrame++;
            }
            else
            {
                SyncCurrentFrame();
                StopPlaying();
                Messenger.Default.Send(new PlayControlsMessage(PlayControlsVisibility.Show));
            }
        }

        /// <summary>
        /// An index outside the list, as with an empty buffer, leaves the image and the progress
        /// value unchanged.
        /// </summary>
        private void SyncCurrentFrame()
        {
            if (CurrentFrame < buffer.Count && CurrentFrame >= 0)
            {
                // The stream is decoded into the existing BitmapImage, so the Image property
                // itself does not change and raises no notification.
                Image.SetSource(buffer[CurrentFrame]);
                if (buffer.Count > 1)
                {
                    // Maps the index onto 0 to 640, with the last frame at 640: with 5 frames,
                    // frame 1 gives ceil(640 * 1/4) = 160 and frame 2 gives 320.
                    CurrentFrameProgress = (int)Math.Ceiling(640 * (CurrentFrame / (double)(buffer.Count - 1)));
                }
                else
                {
                    // With one frame the formula above would divide by Count - 1 = 0, so progress
                    // is pinned to 0.
                    CurrentFrameProgress = 0;
                }
            }
        }

        /// <summary>
        /// Creates the BitmapImage that SyncCurrentFrame fills, rewinds to frame 0, leaves the
        /// buffering state and shows the play controls before showing the first frame.
        /// </summary>
        private void PreloadCompleted()
        {
            Image = new BitmapImage();
            CurrentFrame = 0;
            IsBuffering = false;
            Messenger.Default.Send(new PlayControlsMessage(PlayControlsVisibility.Show));
            SyncCurrentFrame();
        }

        /// <summary>
        /// Runs on the worker thread. Frames are gathered in a local list so the shared buffer is
        /// never touched while it grows, and that list replaces buffer only when the loop ends
        /// without cancellation.
        /// </summary>
        private void PreloadBuffer(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            var frames = new List<System.IO.MemoryStream>();
            var worker = (BackgroundWorker)sender;
            foreach (var photo in Project.Photos)
            {
                // On cancellation it returns at once, so buffer keeps the contents Cleanup left in
                // it.
                if (worker.CancellationPending)
                    return;

                var image = ImageUtilities.ReadFile(photo.Thumbnail);
                // The count goes through the dispatcher because it raises PropertyChanged for
                // bound controls. It counts every photo, including those whose read returned null,
                // so it can exceed the number of frames kept.
                Deployment.Current.Dispatcher.BeginInvoke(() => PreloadedFrames += 1);
                if (image != null)
                {
                    frames.Add(image);
                }
            }
            if (!worker.CancellationPending)
            {
                buffer = frames;
            }
        }

        public const string PreloadedFramesPropertyName = "PreloadedFrames";
        public const string CurrentFrameProgressPropertyName = "CurrentFrameProgress";

        private int _preloadedFrames;
        /// <summary>
        /// Starts at 50 until the first SyncCurrentFrame sets it from the frame position.
        /// </summary>
        private int _currentFrameProgress=50;

        /// <summary>
        /// Sets and gets the PreloadedFrames property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int PreloadedFrames
        {
            get
            {
                return _preloadedFrames;
            }
            set
            {
                if (_preloadedFrames == value)
                {
                    return;
                }

                _preloadedFrames = value;
                RaisePropertyChanged(PreloadedFramesPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the CurrentFrameProgress property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int CurrentFrameProgress
        {
            get
            {
                return _currentFrameProgress;
            }
            set
            {
                if (_currentFrameProgress == value)
                {
                    return;
                }

                _currentFrameProgress = value;
                RaisePropertyChanged(CurrentFrameProgressPropertyName);
            }
        }
    }
}
