/*
 * A user control with no logic of its own; the constructor only loads its XAML.
 */
namespace Timelapse2.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class AppTitle : UserControl
    {
        public AppTitle()
        {
            InitializeComponent();
        }
    }
}
