using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;
using Timelapse2.Model;
using Timelapse2.Infra;
using GalaSoft.MvvmLight.Command;
using System.Collections;
using System.Linq;

using System.IO.IsolatedStorage;

namespace Timelapse2.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// Use the <strong>mvvmlocator</strong> snippet to add ViewModelBase properties.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region ENDPOINTS

        /// <summary>
        /// The <see cref="Projects" /> property's name.
        /// </summary>
        public const string ProjectsPropertyName = "Projects";

        /// <summary>
        /// The <see cref="IsProjectListEmpty" /> property's name.
        /// </summary>
        public const string IsProjectListEmptyPropertyName = "IsProjectListEmpty";

        /// <summary>
        /// The <see cref="IsLogoShown" /> property's name.
        /// </summary>
        public const string IsLogoShownPropertyName = "IsLogoShown";

        #endregion

        
        private IEnumerable<Project> _projects;

        /// <summary>
        /// Sets and gets the Projects property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public IEnumerable<Project> Projects
        {
            get
            {
                return _projects;
            }

            set
            {
                if (_projects == value)
                {
                    return;
                }

                _projects = value;
                RaisePropertyChanged(ProjectsPropertyName);
            }
        }

        /// <summary>
        /// Shows newest projects first, assuming the store lists them in insertion order. Reverse
        /// yields a new sequence each time, so the Projects setter always sees a new value and
        /// raises a change.
        /// </summary>
        private void UpdateProjects()
        {
            Projects = Locator.Service.AllProjects.Reverse();
        }

        /// <summary>
        /// The <see cref="IsProjectListEmpty" /> property's backing field.
        /// </summary>
        private bool _isProjectListEmpty;

        /// <summary>
        /// Sets and gets the IsProjectListEmpty property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsProjectListEmpty
        {
            get
            {
                return _isProjectListEmpty;
            }

            set
            {
                if (_isProjectListEmpty == value)
                {
                    return;
                }

                _isProjectListEmpty = value;
                RaisePropertyChanged(IsProjectListEmptyPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsLogoShown" /> property's backing field.
        /// </summary>
        private bool _isLogoShown;

        /// <summary>
        /// Sets and gets the IsLogoShown property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLogoShown
        {
            get
            {
                return _isLogoShown;
            }

            set
            {
                if (_isLogoShown == value)
                {
                    return;
                }

                _isLogoShown = value;
                RaisePropertyChanged(IsLogoShownPropertyName);
            }
        }


        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            // At design time only the sample data is shown; no messenger registrations or
            // collection handlers are attached.
            if (IsInDesignMode)
            {
                IsProjectListEmpty = true;
                Projects = Locator.Service.AllProjects;
            }
            else
            {
                UpdateProjects();

                // Any add or remove rebuilds the reversed list. The handler is never detached, so
                // the service keeps this view model alive.
                Locator.Service.AllProjects.CollectionChanged += (a, b) => UpdateProjects();

                Messenger.Default.Register<SelectProjectMessage>(this, message => ViewProject(message.Content));
                // Flags are recomputed only when this message arrives, not when the collection
                // changes.
                Messenger.Default.Register<RefreshPageStateMessage>(this, message =>
                {
                    var count = Locator.Service.AllProjects.Count;
                    IsProjectListEmpty = count == 0;
                    // The logo shows for one to three projects; for example, with 4 projects it is
                    // hidden.
                    IsLogoShown = count >= 1 && count < 4;
                });
            }
        }

        
        /// <summary>
        /// Hands the project to the open view model before navigating, so the page finds it set
        /// when it loads.
        /// </summary>
        public void ViewProject(Project project)
        {
            ViewModelLocator.OpenStatic.Project = project;
            Messenger.Default.Send(new GoToPageMessage("/Open.xaml"));
        }
        
    }
}
