// Stand-in for Microsoft.Phone.Shell: the application service and its lifetime events, the application bar and
// the system tray with its progress indicator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public bool IsVisible { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        /// <summary>
        /// Unlike Text, these are plain auto-properties that do not pass through Get and Set, so a
        /// binding registered under their names is never read or written; on the phone they are
        /// dependency properties.
        /// </summary>
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Shown text prints a line as it happens.
        /// </summary>
        public string Text
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
                if (IsVisible && !string.IsNullOrEmpty(value))
                    PhoneDevice.Print("Progress: " + value);
            }
        }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
        /// <summary>
        /// A single static indicator shared by every page, where the phone sets one per page as an
        /// attached property through SystemTray.SetProgressIndicator.
        /// </summary>
        public static ProgressIndicator ProgressIndicator { get; set; }
    }
}
