/*
 * LINQ to SQL context that opens the database named by the connection string and exposes the
 * project and photo tables for queries.
 */
using System.Data.Linq;

namespace Timelapse2.Model
{
    public class TimelapseDataContext : DataContext
    {
        public TimelapseDataContext(string connectionString)
            : base(connectionString)
        {
            Projects = GetTable<Project>();
            Photos = GetTable<Photo>();
        }

        public Table<Project> Projects;
        public Table<Photo> Photos;
    }
}
