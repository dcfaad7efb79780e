// Stand-in for Microsoft.Phone.Controls (the frame and its pages) and System.Windows.Navigation: navigation by
// page address to the XAML whose x:Class it names, a back stack, OnNavigatedTo/From, Navigated, NavigationFailed,
// Loaded and orientation changes.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only New and Back are defined. The Silverlight enum also has Forward and Refresh, so no
    /// navigation here ever reports those modes.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        internal Uri Address;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void ChangeOrientation(PageOrientation orientation)
        {
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>
    /// Navigation runs on the dispatcher after the call returns, as on the phone.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public NavigationService NavigationService { get; private set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        internal PhoneApplicationPage Page
        {
            get { return Content as PhoneApplicationPage; }
        }

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page;
                try
                {
                    var path = source.OriginalString.Split('?')[0].TrimStart('/');
                    var assembly = Application.Current.GetType().Assembly;
                    var type = assembly.GetType((string)XamlLoader.ReadResource(assembly, path).Attribute(System.Xml.Linq.XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")));
                    page = (PhoneApplicationPage)Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    var args = new NavigationFailedEventArgs(source, ex is System.Reflection.TargetInvocationException ? ex.InnerException : ex);
                    if (NavigationFailed != null)
                        NavigationFailed(this, args);
                    if (!args.Handled)
                        throw args.Exception;
                    return;
                }
                page.Address = source;
                Leave(source, page, NavigationMode.New);
                if (Page != null)
                    backStack.Push(Page);
                Enter(page, source, NavigationMode.New);
            });
            // Returns true at once, before the page is even looked up. Unlike the real frame, no
            // Navigating event is raised and nothing can cancel the navigation, so a failure shows
            // only later, through NavigationFailed or a throw on the dispatcher.
            return true;
        }

        public void GoBack()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // An empty back stack makes GoBack do nothing here, where the real frame throws
                // InvalidOperationException.
                if (backStack.Count == 0)
                    return;
                var page = backStack.Pop();
                Leave(page.Address, page, NavigationMode.Back);
                Enter(page, page.Address, NavigationMode.Back);
            });
        }

        internal void Leave(Uri uri, object content, NavigationMode mode)
        {
            if (Page != null)
                Page.NavigatedFrom(new NavigationEventArgs(content, uri, mode));
        }

        internal void Enter(PhoneApplicationPage page, Uri uri, NavigationMode mode)
        {
            Content = page;
            page.NavigationService = NavigationService;
            PhoneDevice.Print("Navigated: " + uri.OriginalString);
            var args = new NavigationEventArgs(page, uri, mode);
            if (Navigated != null)
                Navigated(this, args);
            page.NavigatedTo(args);
            page.RaiseLoaded();
        }
    }
}
