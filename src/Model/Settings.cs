/*
 * Exposes app preferences as properties stored in the phone's isolated-storage application
 * settings. Each getter reads through RetrieveSetting with a fixed default, so an unset key
 * returns that default instead of throwing. Each setter writes the key and saves at once. The two
 * Available arrays are plain in-memory properties filled by the constructor and are never stored.
 */
namespace Timelapse2.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO.IsolatedStorage;
    using System.Windows;

    public class Settings
    {
        public Settings()
        {
            AvailableFocusBehaviors = new FocusBehavior[] { FocusBehavior.OnStart, FocusBehavior.BeforeEachShot };
            // These are the choices offered for EnergySavingThreshold, whose own default of 0
            // matches the first entry.
            AvailableEnergySavingIntervals = new int[] { 0, 30, 60, 180};
        }

        public FocusBehavior[] AvailableFocusBehaviors { get; set; }
        public FocusBehavior FocusBehavior
        {
            get { return RetrieveSetting(FocusBehaviorKey, FocusBehavior.OnStart); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[FocusBehaviorKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
        public int LaunchNumber
        {
            get { return RetrieveSetting(LaunchNumberKey, 0); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[LaunchNumberKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// When nothing is stored, the getter returns a new empty list on each call, so items added
        /// to it are lost unless the list is assigned back through the setter.
        /// </summary>
        public List<Size> AvailableResolutions
        {
            get { return RetrieveSetting(AvailableResolutionsKey, new List<Size>()); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[AvailableResolutionsKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public Size Resolution
        {
            get { return RetrieveSetting(ResolutionKey, new Size(640, 480)); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[ResolutionKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public TimeSpan DefaultInterval
        {
            // new TimeSpan(0, 0, 15) means hours, minutes and seconds, so the default interval is
            // 15 seconds.
            get { return RetrieveSetting(DefaultIntervalKey, new TimeSpan(0, 0, 15)); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[DefaultIntervalKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public int EnergySavingThreshold
        {
            get { return RetrieveSetting(EnergySavingThresholdKey, 0); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[EnergySavingThresholdKey] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public int[] AvailableEnergySavingIntervals { get; set; }

        /// <summary>
        /// These are the keys in the shared settings store; renaming one orphans any value already
        /// saved under the old name.
        /// </summary>
        private const string FocusBehaviorKey = "FocusBehavior";
        private const string LaunchNumberKey = "LaunchNumber";
        private const string AvailableResolutionsKey = "AvailableResolutions";
        private const string ResolutionKey = "Resolution";
        private const string DefaultIntervalKey = "DefaultInterval";
        private const string EnergySavingThresholdKey = "EnergySavingThreshold";
        
        /// <summary>
        /// The stored object is unboxed to T, so a value saved as a different type makes the cast
        /// throw instead of falling back to the default.
        /// </summary>
        private static T RetrieveSetting<T>(string settingKey, T defaultValue)
        {
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(settingKey, out object returnValue))
            {
                return (T)returnValue;
            }

            return defaultValue;
        }

    }
}
