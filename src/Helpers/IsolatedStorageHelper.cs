using System.IO.IsolatedStorage;

namespace Timelapse2.Helpers
{
    public class IsolatedStorageHelper
    {
        /// <summary>
        /// Removes only files directly inside the directory; a subdirectory would make the final
        /// delete fail.
        /// </summary>
        public static void DeleteDirectory( string directoryName )
        {
            if( string.IsNullOrEmpty( directoryName ) )
                return;

            using( IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication() )
            {
                // If the directory doesn't exist, exit out
                if( !store.DirectoryExists( directoryName ) )
                    return;

                // Get an array of file names for the directory
                var files = store.GetFileNames( directoryName + "\\*" );

                // Clean up any files inside the directory
                if( files.Length > 0 )
                    for( var i = 0; i < files.Length; i++ )
                        store.DeleteFile( directoryName + "\\" + files[i] );

                // Delete the directory
                store.DeleteDirectory( directoryName );
            }
        }
    }
}
