/*
 * Code-behind for a user control that only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Timelapse2.Infra;

namespace Timelapse2.Controls
{
    public partial class Ad : UserControl
    {
        public Ad()
        {
            InitializeComponent();
        }
    }
}
