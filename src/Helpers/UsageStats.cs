/*
 * Static wrappers that send fixed-name usage events (open, play, save) to the analytics SDK's
 * Api.LogEvent; callers need no instance or setup.
 */
using System;
using Microsoft.Phone.Info;
using FlurryWP7SDK;

namespace Timelapse2.Helpers
{
    public class UsageStats
    {
        public static void Open()
        {
            Api.LogEvent("open");
        }
        public static void Play()
        {
            Api.LogEvent("play");
        }
        public static void Save()
        {
            Api.LogEvent("save");
        }
        public static void LogError(Exception exception, string message = "")
        {
        }
    }
}
