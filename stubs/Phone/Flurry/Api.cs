// Stand-in for the Flurry analytics library (FlurryWP7SDK): each call prints a line.
using System.Windows;

namespace FlurryWP7SDK
{
    public static class Api
    {
        public static void StartSession(string apiKey)
        {
            PhoneDevice.Print("Flurry: session started");
        }

        public static void LogEvent(string eventName)
        {
            PhoneDevice.Print("Flurry: " + eventName);
        }
    }
}
