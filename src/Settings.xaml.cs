/*
 * Settings page code-behind that talks to its view model only through the messenger. On arrival it
 * listens for a camera source to show in a video brush and asks the settings view model to
 * refresh. On leaving it asks for settings to be saved and stops listening.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;
using Timelapse2.Model;
using Timelapse2.ViewModel;

namespace Timelapse2
{
    public partial class Settings : TimelapsePage
    {
        public Settings()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Messenger.Default.Register<SettingsInitCameraSource>(this, message =>
            {
                videoBrush.SetSource(message.Camera);
            });
            // The send is targeted at SettingsViewModel recipients only; registering first means a
            // camera message sent in reply is already handled.
            Messenger.Default.Send<RefreshSettingsMessage, SettingsViewModel>(new RefreshSettingsMessage());
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            Messenger.Default.Send(new SaveSettingsMessage());

            Messenger.Default.Unregister<SettingsInitCameraSource>(this);
        }

        private void ResolutionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
