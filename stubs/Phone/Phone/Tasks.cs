// Stand-in for Microsoft.Phone.Tasks, Microsoft.Phone.Info and Microsoft.Phone.Marketplace: launchers print one
// line each through the host; the device answers with this machine's figures; the licence is a trial.
using System;
using System.Diagnostics;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Only prints the fields; no mail composer opens.
        /// </summary>
        public void Show()
        {
            PhoneDevice.Print("EmailComposeTask: To=" + To + "; Subject=" + Subject + "; Body=" + Body);
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            PhoneDevice.Print("MarketplaceReviewTask");
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            PhoneDevice.Print("MarketplaceDetailTask");
        }
    }

    public class ShareLinkTask
    {
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }

        public void Show()
        {
            PhoneDevice.Print("ShareLinkTask: Title=" + Title + "; LinkUri=" + LinkUri + "; Message=" + Message);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public enum PowerSource
    {
        Battery,
        External
    }

    public static class DeviceStatus
    {
        public static long ApplicationCurrentMemoryUsage
        {
            get { return Environment.WorkingSet; }
        }

        public static long ApplicationPeakMemoryUsage
        {
            get { return Process.GetCurrentProcess().PeakWorkingSet64; }
        }

        public static string DeviceFirmwareVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public static string DeviceHardwareVersion
        {
            get { return Environment.ProcessorCount + " cores"; }
        }

        public static string DeviceManufacturer
        {
            // A fixed string, whatever machine runs the program.
            get { return "Phone stand-in"; }
        }

        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static long DeviceTotalMemory
        {
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static PowerSource PowerSource
        {
            // Always External here, where a phone reports Battery whenever it is unplugged.
            get { return PowerSource.External; }
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// Answers as the store does for an unpaid app: a trial.
    /// </summary>
    public class LicenseInformation
    {
        internal static bool Paid;

        public bool IsTrial()
        {
            return !Paid;
        }
    }
}
