using System.Collections.ObjectModel;
using System.Data.Linq;

namespace Timelapse2.Model
{
    public class ProjectServiceDesign : IProjectService
    {
        public void SubmitChanges()
        {
        }

        public void LoadProjects()
        {
        }

        public void AddNewProject(Project project)
        {

        }

        public Photo AddNewPhoto(Project project)
        {
            return null;
        }

        public void DeleteProject(Project project)
        {

        }

        public ObservableCollection<Project> AllProjects
        {
            // Every read builds a fresh collection of three projects, each holding three empty
            // photos, as sample items for the designer; setting the property is ignored.
            get
            {
                ObservableCollection<Project> allProjects = new ObservableCollection<Project>();

                allProjects.Add(new Project { Photos = new EntitySet<Photo> { new Photo(), new Photo(), new Photo() } });
                allProjects.Add(new Project { Photos = new EntitySet<Photo> { new Photo(), new Photo(), new Photo() } });
                allProjects.Add(new Project { Photos = new EntitySet<Photo> { new Photo(), new Photo(), new Photo() } });


                return allProjects;
            }
            set
            {
                
            }
        }
    }
}
