/*
 * Page code-behind with no logic beyond loading its XAML in the constructor.
 */
namespace Timelapse2
{
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Phone.Controls;

    public partial class Tips : PhoneApplicationPage
    {
        public Tips()
        {
            InitializeComponent();
        }
  }
}
