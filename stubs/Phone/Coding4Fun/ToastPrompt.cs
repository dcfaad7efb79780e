// Stand-in for Coding4Fun's ToastPrompt (Coding4Fun.Phone.Controls): Show prints the toast; the host's toast
// command taps the last one shown.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        internal static ToastPrompt Last;

        public string Title { get; set; }
        public string Message { get; set; }
        public Orientation TextOrientation { get; set; }
        public int MillisecondsUntilHidden { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        public void Show()
        {
            Last = this;
            PhoneDevice.Print("Toast: " + Title + " - " + Message);
        }

        internal void RaiseTap()
        {
            if (Tap != null)
                Tap(this, new GestureEventArgs());
        }
    }
}
