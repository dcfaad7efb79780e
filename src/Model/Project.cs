/*
 * Maps a timelapse project to a row of a LINQ to SQL table and links it to its Photo rows through
 * ProjectID. Each mapped property raises PropertyChanging before its field changes and
 * PropertyChanged after, which lets the DataContext track edits and lets bound pages refresh. The
 * photo count, the thumbnail and whether a GIF was exported are derived from stored data rather
 * than stored themselves. A version column lets the DataContext detect rows that changed after
 * they were read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Microsoft.Phone.Data.Linq;
using System;

namespace Timelapse2.Model
{
    [Table]
    public class Project : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private const string ProjectIDPropertyName = "ProjectID";
        private int projectID;

        /// <summary>
        /// The database assigns this value when the row is inserted, and it is copied back into the
        /// object on insert; photos refer to their project through it.
        /// </summary>
        [Column(IsDbGenerated = true, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public int ProjectID
        {
            get { return projectID; }
            set
            {
                NotifyPropertyChanging(ProjectIDPropertyName);
                projectID = value;
                NotifyPropertyChanged(ProjectIDPropertyName);
            }
        }

        private const string IntervalPropertyName = "Interval";
        private int interval;
        [Column]
        public int Interval
        {
            get { return interval; }
            set
            {
                NotifyPropertyChanging(IntervalPropertyName);
                interval = value;
                NotifyPropertyChanged(IntervalPropertyName);
            }
        }

        private const string ExportPrefixPropertyName = "ExportPrefix";
        private string exportPrefix;
        [Column]
        public string ExportPrefix
        {
            get { return exportPrefix; }
            set
            {
                NotifyPropertyChanging(ExportPrefixPropertyName);
                exportPrefix = value;
                NotifyPropertyChanged(ExportPrefixPropertyName);
            }
        }

        private Photo _Thumbnail;

        /// <summary>
        /// LINQ to SQL reads and compares this row version on update, so an update to a row that
        /// changed since it was loaded raises a conflict instead of overwriting it.
        /// </summary>
        [Column(IsVersion = true)]
        private Binary _version;

        public const string PhotosPropertyName = "Photos";

        /// <summary>
        /// Created empty together with the object, so Photos is never null; LINQ to SQL fills it
        /// with the rows whose ProjectID matches this project.
        /// </summary>
        private EntitySet<Photo> photos = new EntitySet<Photo>();

        [Association(Storage = "photos", OtherKey = "ProjectID")]
        public IList<Photo> Photos
        {
            get { return photos; }
            set
            {
                NotifyPropertyChanging(PhotosPropertyName);
                // Assign replaces the contents of the existing set instead of swapping in the
                // given collection, so the association storage stays the same object.
                photos.Assign(value);
                NotifyPropertyChanged(PhotosPropertyName);
            }
        }

        public int PhotosCount
        {
            // Counts only photos whose ImagesSaved is true, so a project with three photos of
            // which two are saved reports 2; Photos is enumerated again on every read.
            get { return Photos.Count(p => p.ImagesSaved); }
        }

        /// <summary>
        /// Gets/sets the thumbnail for the project, which is equivalent to the first frame of the timelapse.
        /// </summary>
        /// <remarks>
        /// Setting this property raises a PropertyChanged event.
        /// </remarks>
        public Photo Thumbnail
        {
            get
            {
                // Caches the first photo. Later changes to Photos leave the cached value in place
                // until the setter is used, and setting null makes the next read look up the first
                // photo again.
                if (_Thumbnail == null)
                {
                    _Thumbnail = Photos.FirstOrDefault();
                    // Raises a change notification from inside a getter once a photo is found, so
                    // bindings read this property a second time and then get the cached photo.
                    if (_Thumbnail != null)
                    {
                        NotifyPropertyChanged("Thumbnail");
                    }
                }

                return _Thumbnail;
            }
            set
            {
                // Assigning the value already held raises no events.
                if (value != _Thumbnail)
                {
                    NotifyPropertyChanging("Thumbnail");
                    _Thumbnail = value;

                    NotifyPropertyChanged("Thumbnail");
                }
            }
        }

        [Column(DbType = "NVarChar(50)", CanBeNull = true)]
        public string ExportedGif
        {
            get { return _ExportedGif; }
            set
            {
                if (value != _ExportedGif)
                {
                    NotifyPropertyChanging("ExportedGif");
                    _ExportedGif = value;
                    NotifyPropertyChanged("ExportedGif");
                }
            }
        }

        /// <summary>
        /// False for both null and an empty string, so clearing ExportedGif to either value marks
        /// the project as having no GIF.
        /// </summary>
        public bool HasExportedGif { get { return !String.IsNullOrEmpty(ExportedGif); } }

        /// <summary>
        /// Size of ExportedGif, in bytes
        /// </summary>
        [Column(CanBeNull = true)]
        public Double? ExportedGifSize
        {
            get { return _ExportedGifSize; }
            set
            {
                // Nullable comparison: null against null counts as equal and raises nothing, while
                // null against a number raises both events.
                if (value != _ExportedGifSize)
                {
                    NotifyPropertyChanging("ExportedGifSize");
                    _ExportedGifSize = value;
                    NotifyPropertyChanged("ExportedGifSize");
                }
            }
        }

        [Column]
        public DateTime? ExportedGifCreated
        {
            get { return _ExportedGifCreated; }
            set
            {
                if (value != _ExportedGifCreated)
                {
                    NotifyPropertyChanging("ExportedGifCreated");
                    _ExportedGifCreated = value;
                    NotifyPropertyChanged("ExportedGifCreated");
                }
            }
        }

        private string _ExportedGif;
        private Double? _ExportedGifSize;
        private DateTime? _ExportedGifCreated;


        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify the page that a data context property changed
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Used to notify the page that a data context property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
