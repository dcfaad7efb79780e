// Stand-in for Telerik's phone controls (Telerik.Windows.Controls): the frame, and the tile animation, whose
// container is kept and not animated.
using System.Windows;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls
{
    public class RadPhoneApplicationFrame : PhoneApplicationFrame
    {
    }

    public static class RadTileAnimation
    {
        public static readonly DependencyProperty ContainerToAnimateProperty =
            DependencyProperty.RegisterAttached("ContainerToAnimate", typeof(object), typeof(RadTileAnimation), null);
    }
}
