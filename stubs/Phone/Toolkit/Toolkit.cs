// Stand-in for the Silverlight for Windows Phone toolkit (Microsoft.Phone.Controls): gestures, ListPicker and
// TimeSpanPicker. The host raises the gestures; the pickers keep their selection and value.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class GestureEventArgs : EventArgs
    {
        internal Point Position;

        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    /// <summary>
    /// The angle is as the page sees it, 0 to the right and 90 down; the direction follows from it.
    /// </summary>
    public class FlickGestureEventArgs : GestureEventArgs
    {
        internal FlickGestureEventArgs(double angle)
        {
            Angle = angle;
            var alongWidth = Math.Abs(Math.Cos(angle * Math.PI / 180)) >= Math.Abs(Math.Sin(angle * Math.PI / 180));
            Direction = alongWidth ? Orientation.Horizontal : Orientation.Vertical;
        }

        public double Angle { get; private set; }
        public Orientation Direction { get; private set; }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<FlickGestureEventArgs> Flick;

        internal void RaiseTap(object sender, GestureEventArgs e)
        {
            if (Tap != null)
                Tap(sender, e);
        }

        internal void RaiseFlick(object sender, FlickGestureEventArgs e)
        {
            if (Flick != null)
                Flick(sender, e);
        }
    }

    public static class GestureService
    {
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            object listener;
            return obj.Values.TryGetValue("GestureService.GestureListener", out listener) ? (GestureListener)listener : null;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            obj.Values["GestureService.GestureListener"] = value;
        }
    }

    public class ListPicker : Selector
    {
        public object Header { get { return Get<object>(); } set { Set(value); } }
    }

    public class TimeSpanPicker : Control
    {
        public object Header { get { return Get<object>(); } set { Set(value); } }
        public TimeSpan? Value { get { return Get<TimeSpan?>(); } set { Set(value); } }
    }
}
