/*
 * Contract for a project store. It loads projects into an observable collection, adds projects and
 * photos, deletes projects and saves changes through SubmitChanges.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace Timelapse2.Model
{
    public interface IProjectService
    {
        void SubmitChanges();

        void LoadProjects();
        void AddNewProject(Project project);
        Photo AddNewPhoto(Project project);
        void DeleteProject(Project project);

        ObservableCollection<Project> AllProjects { get; set; }
    }
}
