/*
 * Caches whether the app runs under a trial license; IsTrial reads false until DetermineIfTrial
 * queries the Marketplace license.
 */
using Microsoft.Phone.Marketplace;

namespace Timelapse2.Helpers
{
    public class TrialManager
    {
        public bool IsTrial { get; private set; }

        public void DetermineIfTrial()
        {
            LicenseInformation information = new LicenseInformation();
            IsTrial = information.IsTrial();
        }
    }
}
