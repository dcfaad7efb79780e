/*
 * Static helpers with no shared state: a device and OS summary, the app version read from the
 * manifest, filename cleanup and relative date text. SubmitErrorReport builds its report from
 * GetDeviceInfo and GetAppVersion and hands it to the phone's email composer.
 */
using Microsoft.Phone.Info;
using System;
using System.Text;
using System.Xml.Linq;
using Microsoft.Phone.Tasks;
namespace Timelapse2.Helpers
{
    public class Utilities
    {
        public static string GetDeviceInfo()
        {
            // application memory
            long memoryUsage = DeviceStatus.ApplicationCurrentMemoryUsage;
            long peakMemoryUsage = DeviceStatus.ApplicationPeakMemoryUsage;

            // device
            string firmwareVersion = DeviceStatus.DeviceFirmwareVersion;
            string hardwareVersion = DeviceStatus.DeviceHardwareVersion;
            string manufacturer = DeviceStatus.DeviceManufacturer;
            string deviceName = DeviceStatus.DeviceName;
            long totalMemory = DeviceStatus.DeviceTotalMemory;

            // environment
            string appVersion = System.Environment.OSVersion.Version.ToString();

            // power
            Microsoft.Phone.Info.PowerSource power = DeviceStatus.PowerSource;

    		StringBuilder info = new StringBuilder();

            info.AppendLine("Device Name: " + deviceName);
            info.AppendLine("Memory Usage: " + memoryUsage);
            info.AppendLine("Peak Memory Usage: " + peakMemoryUsage);
            info.AppendLine("Firmware Version: " + firmwareVersion);
            info.AppendLine("Hardware Version: " + hardwareVersion);
            info.AppendLine("Manufacturer: " + manufacturer);
            info.AppendLine("Total Memory: " + totalMemory);
            info.AppendLine("Power Source: " + power.ToString());
            info.AppendLine("Operating System: Windows Phone " + appVersion);

            return info.ToString();
        }

        public static string GetAppVersion()
        {
            // Loads the packaged manifest on every call and expects an App element with a Version
            // attribute under the root; if either is absent the chained calls throw.
            XElement root = XDocument.Load("WMAppManifest.xml").Root;
            string result = root.Element("App").Attribute("Version").Value;
            return result;
        }

        public static string SanitizeFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return string.Empty;
            // Strips only colons and both kinds of slash, e.g. "a:b/c\d" becomes "abcd"; other
            // characters pass through, and null or empty input gives an empty string.
            return filename.Replace(":", "").Replace("/", "").Replace(@"\", "");
        }

        public static string GetPrettyDate(DateTime? d)
        {
            if (!d.HasValue) return null;
            // The int casts truncate toward zero, so a time a few hours in the future gives
            // dayDiff 0 and a negative secDiff, which reads as Few moments ago; only a full day
            // ahead or more returns null.
            TimeSpan s = DateTime.Now.Subtract(d.Value);
            int dayDiff = (int)s.TotalDays;
            int secDiff = (int)s.TotalSeconds;

            if (dayDiff < 0 || dayDiff >= 31)
                return null;

            // Within a day the seconds pick the wording: 5400 s gives 1 hour ago and 9000 s gives
            // floor(9000/3600) = 2 hours ago; a dayDiff of 0 always hits one of these returns,
            // since secDiff then stays below 86400.
            if (dayDiff == 0)
            {
                if (secDiff < 60) return "Few moments ago";
                if (secDiff < 120) return "1 minute ago";
                if (secDiff < 3600) return string.Format("{0} minutes ago", Math.Floor((double)secDiff / 60));
                if (secDiff < 7200) return "1 hour ago";
                if (secDiff < 86400) return string.Format("{0} hours ago", Math.Floor((double)secDiff / 3600));
            }
            if (dayDiff == 1) return "yesterday";
            if (dayDiff < 7) return string.Format("{0} days ago", dayDiff);
            // Weeks round up: 10 days gives ceiling(10/7) = 2 weeks ago, and exactly 7 days gives
            // 1 weeks ago.
            if (dayDiff < 31) return string.Format("{0} weeks ago", Math.Ceiling((double)dayDiff / 7));
            return null;
        }

        public static void SubmitErrorReport(string errorType, string errorMessage)
        {
            StringBuilder detail = new StringBuilder();

            detail.AppendLine(errorType);
    		detail.AppendLine("");
    		detail.AppendLine("ERROR DETAILS:");
    		detail.AppendLine(errorMessage);
    		detail.AppendLine("");
    		detail.AppendLine("PHONE DETAILS:");
            detail.Append(GetDeviceInfo());

    		EmailComposeTask email = new EmailComposeTask();

    		email.To = "feedback@share.example";
    		email.Subject = "Error occured in Timelpse Pro " + GetAppVersion();
    		email.Body = detail.ToString();
    		email.Show();
        }
        public static void ShowMarketplacePage()
        {
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.Show();
        }
    }
}
