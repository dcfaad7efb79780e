// Stand-in for the phone's ad control (Microsoft.Advertising.Mobile.UI): a plain element that shows no ads.
using System.Windows.Controls;

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
    }
}
