using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Model;

namespace Timelapse2.ViewModel
{
    //
    // This provides a number of utilities that are useful for all of the various ViewModels
    //
    public class ProjectCentricViewModelBase : ViewModelBase
    {
        private bool designTimeIsTrial = false;
        private bool designTimeApply = false;
        public bool IsTrial
        {
            // A value set here, as at design time, overrides the trial manager from then on.
            get { return designTimeApply ? designTimeIsTrial : Infra.Locator.TrialManager.IsTrial; }
            set 
            {
                designTimeApply = true;
                designTimeIsTrial = value;
            }
        }

        private Project _project;
        public const string ProjectPropertyName = "Project";
        public Project Project
        {
            get
            {
                return _project;
            }

            set
            {
                // Compares references, so assigning the same instance raises no notification.
                if (_project == value) return;
                _project = value;
                RaisePropertyChanged(ProjectPropertyName);
            }
        }

        /// <summary>
        /// Sends a message instead of touching the UI, so it can be called from any view model.
        /// </summary>
        public void ProgressIndicator(bool on, string text = "")
        {
            Messenger.Default.Send(new Messages.ToggleProgressIndicatorMessage()
            {
                ShowProgress = on,
                OptionalText = text
            });
        }

        #region Dispatching

        /// <summary>
        /// Ensure action a is executed on the UI thread, to access UI collections and the like.
        /// </summary>
        protected System.Windows.Threading.DispatcherOperation Dispatcher(Action a)
        {
            // Queues the action and returns at once; it does not wait for the action to run.
            return System.Windows.Deployment.Current.Dispatcher.BeginInvoke(a);
        }

        #endregion
    }
}
