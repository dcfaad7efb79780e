/*
 * Code-behind for the page of an opened timelapse, which talks to view models mostly through the
 * MvvmLight messenger. Navigating in plays the show-controls storyboard, asks for the opened
 * project to be refreshed and starts listening for a deletion-completed animation request.
 * Navigating away stops that listening. The button handlers confirm a deletion, or hand the opened
 * project to an export view model and request navigation.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;
using Timelapse2.ViewModel;
using Microsoft.Devices;
using Timelapse2.Model;

namespace Timelapse2
{
    public partial class Open : TimelapsePage
    {
        public Open()
        {
            InitializeComponent();
            ShowTray = false;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            VibrateController vibrator = VibrateController.Default;
            vibrator.Start(TimeSpan.FromMilliseconds(300));
            // The phone vibrates for 300 ms before asking. Only OK sends the delete message, and
            // Cancel does nothing.
            if (MessageBox.Show("You will loose all photos taken for this timelapse.", "Delete this timelapse?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Messenger.Default.Send(new DeleteOpenedProject());
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ShowControls.Begin();
            Messenger.Default.Send(new RefreshOpenedProject.RefreshOpenedProjectPage());

            // Registered on each navigation to this page and unregistered when it is left, so only
            // the shown page runs its animation.
            Messenger.Default.Register<StartAnimationMessage>(this, m => 
            {
                if (m.Content == "DeletionCompleted")
                {
                    this.DeletionCompleted.Begin();
                }
            });
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Removes every StartAnimationMessage handler held for this page. Without it, each
            // return visit would add one more registration.
            Messenger.Default.Unregister<StartAnimationMessage>(this);
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            // The project is copied to the export view model before the navigation request, so the
            // target page finds it already set.
            ViewModelLocator.ExportPhotosStatic.Project = ViewModelLocator.OpenStatic.Project;
            Messenger.Default.Send(new GoToPageMessage("/ExportPhotos.xaml"));
        }

        private void Gif_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.ExportVideoStatic.Project = ViewModelLocator.OpenStatic.Project;
            Messenger.Default.Send(new GoToPageMessage("/UploadVideo.xaml"));
        }

        private void DeletionCompleted_Completed(object sender, EventArgs e)
        {
            // set datacontext to null here so the user does not see a 'befler' of the next screen
            this.DataContext = null;

            // If there is no earlier page to go back to, this page stays on screen with its data
            // context cleared.
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
        }
     }
}
