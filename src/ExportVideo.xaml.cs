/*
 * Video-export page that sends its init message only on an arrival while the inherited
 * IsUserBackingIntoApp flag is false.
 */
namespace Timelapse2
{
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using Timelapse2.Messages;

    public partial class ExportVideo : TimelapsePage
    {
        public ExportVideo()
        {
            InitializeComponent();
        }
        
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Setting the flag right after sending stops later arrivals from sending the init
            // message again while it stays true.
            if (IsUserBackingIntoApp == false)
            {
                Messenger.Default.Send(new InitExportVideoMessage());
                IsUserBackingIntoApp = true;
            }
        }
    }
}
