/*
 * View model for the settings page that exposes camera resolutions and focus behaviors for binding
 * and writes the user's choices into the shared Locator.Settings. A refresh message fills the
 * resolution list from settings, first reading it from a temporary camera when settings hold none.
 * A save message stores the selected resolution back. Focus behavior reads and writes settings
 * directly, while the resolution stays only an index until a save. In design mode it fills sample
 * data and registers for no messages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Devices;
using Timelapse2.Infra;
using Timelapse2.Model;
using Timelapse2.Messages;

namespace Timelapse2.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {
        public const string AvailableResolutionsPropertyName = "AvailableResolutions";
        public const string ResolutionSelectedIndexPropertyName = "ResolutionSelectedIndex";
        public const string FocusBehaviorsPropertyName = "FocusBehaviors";
        
        
        /// <summary>
        /// Null until a refresh loads it, which is why the save handler checks for null.
        /// </summary>
        private List<Size> _availableResolutions = null;
        public List<Size> AvailableResolutions
        {
            get
            {
                return _availableResolutions;
            }
            set
            {
                if (_availableResolutions == value)
                    return;
                
                _availableResolutions = value;
                
                RaisePropertyChanged(AvailableResolutionsPropertyName);
            }
        }

        /// <summary>
        /// -1 means no selection, which is also what IndexOf returns when the stored resolution
        /// isn't in the list.
        /// </summary>
        private int _resolutionSelectedIndex = -1;
        public int ResolutionSelectedIndex
        {
            get
            {
                return _resolutionSelectedIndex;
            }
            // Unlike the other setters, this one raises the change even when the value is
            // unchanged.
            set
            {
                _resolutionSelectedIndex = value;
                
                RaisePropertyChanged(ResolutionSelectedIndexPropertyName);
            }
        }

        private FocusBehavior[] focusBehaviors;
        public FocusBehavior[] FocusBehaviors
        {
            get
            {
                return focusBehaviors;
            }
            set
            {
                // This is a reference comparison, so assigning a new array with the same items
                // still raises the change.
                if (focusBehaviors == value)
                    return;

                focusBehaviors = value;
                RaisePropertyChanged(FocusBehaviorsPropertyName);
            }
        }

        string CurrentFocusBehaviorPropertyName = "CurrentFocusBehavior";
        public FocusBehavior CurrentFocusBehavior
        {
            get
            {
                return Locator.Settings.FocusBehavior;
            }
            set
            {
                // Writes go straight to Locator.Settings, so a focus change takes effect without a
                // save message.
                if (Locator.Settings.FocusBehavior == value)
                    return;
                
                Locator.Settings.FocusBehavior = value;
                RaisePropertyChanged(CurrentFocusBehaviorPropertyName);
            }
        }

        public SettingsViewModel()
        {
            if (IsInDesignMode)
            {
                AvailableResolutions = new List<Size>();
                AvailableResolutions.Add(new Size(640,480));
                AvailableResolutions.Add(new Size(1280, 760));

                FocusBehaviors = new FocusBehavior[] { FocusBehavior.OnStart, FocusBehavior.BeforeEachShot };
            }
            else
            {
                Messenger.Default.Register<RefreshSettingsMessage>(this, (message) =>
                {
                    // An empty cached list means the camera hasn't been queried yet. Once read,
                    // the list is kept in settings and later refreshes skip the camera.
                    if (Locator.Settings.AvailableResolutions.Count == 0)
                    {
                        ReadResolutionsFromCamera();
                    }
                    else
                    {
                        DisplayCurrentResolutionSettings();
                    }
                });

                Messenger.Default.Register<SaveSettingsMessage>(this, (message) =>
                {
                    // Needs a loaded list and a valid index; otherwise the stored resolution stays.
                    if (this.AvailableResolutions != null && this.ResolutionSelectedIndex >= 0)
                    {
                        Locator.Settings.Resolution = this.AvailableResolutions[this.ResolutionSelectedIndex];
                    }
                });
            }
        }

        private void ReadResolutionsFromCamera()
        {
            // The camera serves only to learn its resolutions. It is passed out in
            // SettingsInitCameraSource, and its Initialized handler does the rest.
            var cam = new PhotoCamera();
            cam.Initialized += (o, e) =>
            {
                // Initialized can be raised off the UI thread, so the work is moved to the
                // dispatcher before it touches bound properties.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (e.Succeeded)
                    {
                        // The camera's resolutions are copied into a new List, so settings keep
                        // their own list.
                        Locator.Settings.AvailableResolutions = new List<Size>((o as PhotoCamera).AvailableResolutions);
                        DisplayCurrentResolutionSettings();
                    }
                    else
                    {
                        (o as PhotoCamera).Dispose();
                        throw new Exception("Camera failed to initialize");
                    }

                    (o as PhotoCamera).Dispose();
                });
            };

            Messenger.Default.Send(new SettingsInitCameraSource() { Camera = cam });
        }

        private void DisplayCurrentResolutionSettings()
        {
            this.AvailableResolutions = Locator.Settings.AvailableResolutions;
            // The selection is found by equality with the stored resolution, so a stored 640x480
            // in the list [1280x720, 640x480] gives index 1.
            this.ResolutionSelectedIndex = this.AvailableResolutions.IndexOf(Locator.Settings.Resolution);
        }
    }
}
