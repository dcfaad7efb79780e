// Stand-in for the phone's System.IO.IsolatedStorage: the store is a folder the host gives, in which '\' and '/'
// both separate folders; ApplicationSettings persists to a file in it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile : IDisposable
    {
        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(PhoneDevice.StoreFolder);
            return new IsolatedStorageFile();
        }

        internal static string Map(string path)
        {
            return Path.Combine(PhoneDevice.StoreFolder, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path)
        {
            return File.Exists(Map(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Map(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(Map(dir));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Map(file));
        }

        public void DeleteDirectory(string dir)
        {
            Directory.Delete(Map(dir));
        }

        public string[] GetFileNames(string searchPattern)
        {
            var full = Map(searchPattern);
            var folder = Path.GetDirectoryName(full);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(full)).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(Map(path), mode, access);
        }

        /// <summary>
        /// Dispose does nothing in this stub, so the object stays usable afterwards, whereas the
        /// real IsolatedStorageFile releases the store when it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Shared as on the phone: a file open for reading can be read again, one open for writing is held alone.
    /// </summary>
    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None)
        {
        }
    }

    /// <summary>
    /// Kept in the store's Settings.json, each value with its type name.
    /// </summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        static IsolatedStorageSettings applicationSettings;

        static string File_
        {
            get { return IsolatedStorageFile.Map("Settings.json"); }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    if (File.Exists(File_))
                        foreach (var pair in JsonNode.Parse(File.ReadAllText(File_)).AsObject())
                        {
                            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)pair.Value["Type"])).First(t => t != null);
                            applicationSettings[pair.Key] = pair.Value["Value"].Deserialize(type);
                        }
                }
                return applicationSettings;
            }
        }

        public void Save()
        {
            var json = new JsonObject();
            foreach (var pair in this)
                json[pair.Key] = new JsonObject { ["Type"] = pair.Value.GetType().FullName, ["Value"] = JsonSerializer.SerializeToNode(pair.Value, pair.Value.GetType()) };
            Directory.CreateDirectory(PhoneDevice.StoreFolder);
            File.WriteAllText(File_, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
