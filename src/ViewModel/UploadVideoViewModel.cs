/*
 * View model whose only command sends a navigation message for the export-video page; in the
 * designer, it also sets the inherited IsTrial flag.
 */
namespace Timelapse2.ViewModel
{
    using System.Windows;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Timelapse2.Messages;

    public class UploadVideoViewModel : ProjectCentricViewModelBase
    {
        public UploadVideoViewModel()
        {
            GoToExportCommand = new RelayCommand(() => { Messenger.Default.Send(new GoToPageMessage("/ExportVideo.xaml")); });
            if (IsInDesignMode)
            {
                IsTrial = true;
            }
        }

        public ICommand GoToExportCommand { get; set; }
    }
}
