/*
 * Keeps projects and their photos in a LINQ to SQL database and mirrors the projects in an
 * observable collection for binding. The collection is loaded lazily on the first read of
 * AllProjects. Adds write to the database first and then to the collection. Deletion also removes
 * the project's isolated-storage directory, which is named after the project ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using Timelapse2.Helpers;
using System.ComponentModel;
using System.Data.Linq;
using System.Windows;

namespace Timelapse2.Model
{
    public class ProjectService : IProjectService, INotifyPropertyChanged
    {
        private readonly TimelapseDataContext db; 
        private ObservableCollection<Project> _allProjects;

        public ProjectService(string connectionString)
        {
            db = new TimelapseDataContext(connectionString);
        }

        public ObservableCollection<Project> AllProjects
        {
            get
            {
                if (_allProjects == null)
                    LoadProjects();

                return _allProjects;
            }
            set
            {
                _allProjects = value;
                NotifyPropertyChanged("AllProjects");
            }
        }

        public void LoadProjects()
        {
            // Assigning through the property raises PropertyChanged; handlers attached to the
            // previous collection's CollectionChanged are not carried over to the new instance.
            AllProjects = new ObservableCollection<Project>(from Project project in db.Projects select project);
        }

        public void AddNewProject(Project project)
        {
            db.Projects.InsertOnSubmit(project);
            db.SubmitChanges();

            AllProjects.Add(project);
        }

        public Photo AddNewPhoto(Project project)
        {
            var newPhoto = new Photo
            {
                Created = System.DateTime.Now,
                Project = project
            };

            // Adding to Photos links the photo to its project in memory before the insert is
            // submitted.
            project.Photos.Add(newPhoto);

            db.Photos.InsertOnSubmit(newPhoto);
            db.SubmitChanges();

            return newPhoto;
        }

        public void DeleteProject(Project project)
        {
            if (project == null)
                return;

            IsolatedStorageHelper.DeleteDirectory(project.ProjectID.ToString());

            // The collection removal is queued on the UI dispatcher and runs after this method
            // returns, while the directory and database deletes happen synchronously here.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                AllProjects.Remove(project);
            });
            
            db.Photos.DeleteAllOnSubmit(project.Photos);
            db.Projects.DeleteOnSubmit(project);
            db.SubmitChanges();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void SubmitChanges()
        {
            db.SubmitChanges();
        }
    }
}
