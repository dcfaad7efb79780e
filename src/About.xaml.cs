/*
 * Code-behind for an about page whose two click handlers hand off to phone tasks: one opens the
 * store review screen, the other composes a feedback email.
 */
namespace Timelapse2
{
    using System.Windows;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;
    using Timelapse2.Helpers;

    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void Review_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.To = "feedback@timelapse.example";
            // The app version goes into the subject, so each feedback message shows which build it
            // came from.
            emailComposeTask.Subject = "Timelapse " + Utilities.GetAppVersion() + " - Feedback";
            emailComposeTask.Show();
        }
    }
}
