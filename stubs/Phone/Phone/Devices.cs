// Stand-in for Microsoft.Devices (the camera, its shutter key, vibration) and Microsoft.Xna.Framework.Media (the
// picture library). The camera raises its events from another thread; a shot is a JPEG at the chosen resolution,
// made from the JPEG files of the folder the host gives, in name order and cycling, or else a plain frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SixLabors.ImageSharp;
using Size = System.Windows.Size;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Microsoft.Devices
{
    public enum FlashMode
    {
        On = 1,
        Off = 2,
        Auto = 3
    }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded, Exception exception)
        {
            Succeeded = succeeded;
            Exception = exception;
        }

        public bool Succeeded { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class ContentReadyEventArgs : EventArgs
    {
        public ContentReadyEventArgs(Stream imageStream)
        {
            ImageStream = imageStream;
        }

        public Stream ImageStream { get; private set; }
    }

    public class PhotoCamera : IDisposable
    {
        static int shots;
        bool disposed;

        public PhotoCamera()
        {
            Resolution = new Size(640, 480);
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;
        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;
        public event EventHandler<CameraOperationCompletedEventArgs> CaptureCompleted;

        public IEnumerable<Size> AvailableResolutions
        {
            // A fixed list of three sizes whatever the host machine has, where the real property
            // reports the camera sensor's own resolutions.
            get { return new[] { new Size(640, 480), new Size(1280, 960), new Size(2048, 1536) }; }
        }

        public Size Resolution { get; set; }
        public FlashMode FlashMode { get; set; }

        public bool IsFocusAtPointSupported
        {
            // Always true here; on a phone the answer depends on the camera.
            get { return true; }
        }

        static string[] Frames
        {
            get
            {
                var folder = PhoneDevice.CameraFolder;
                return folder == null ? null : Directory.GetFiles(folder).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            }
        }

        /// <summary>
        /// Runs off the UI thread, counted as an operation under way so that the host waits for it.
        /// </summary>
        static void Background(Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            Interlocked.Increment(ref dispatcher.Outstanding);
            Task.Run(() =>
            {
                try { action(); }
                finally { Interlocked.Decrement(ref dispatcher.Outstanding); }
            });
        }

        internal void Start()
        {
            Background(() =>
            {
                var frames = Frames;
                var ok = frames == null || frames.Length > 0;
                if (Initialized != null && !disposed)
                    Initialized(this, new CameraOperationCompletedEventArgs(ok, ok ? null : new InvalidOperationException("No camera frames")));
            });
        }

        /// <summary>
        /// Focusing and capturing take half a second of the phone's clock, then finish on another thread.
        /// </summary>
        static void Later(Action action)
        {
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(0.5) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Background(action);
            };
            timer.Start();
        }

        public void Focus()
        {
            Later(() =>
            {
                if (AutoFocusCompleted != null && !disposed)
                    AutoFocusCompleted(this, new CameraOperationCompletedEventArgs(true, null));
            });
        }

        /// <summary>
        /// The point is ignored and a plain Focus runs instead.
        /// </summary>
        public void FocusAtPoint(double x, double y)
        {
            Focus();
        }

        /// <summary>
        /// Does nothing, so a focus already started still completes and raises AutoFocusCompleted.
        /// </summary>
        public void CancelFocus()
        {
        }

        public void CaptureImage()
        {
            var shot = shots++;
            var size = Resolution;
            Later(() =>
            {
                var frames = Frames;
                Image<Rgba32> image;
                if (frames != null && frames.Length > 0)
                    image = SixLabors.ImageSharp.Image.Load<Rgba32>(frames[shot % frames.Length]);
                else
                    image = new Image<Rgba32>(1, 1, new Rgba32((byte)(shot * 40), (byte)(255 - shot * 40), (byte)(shot * 90)));
                var stream = new MemoryStream();
                using (image)
                {
                    image.Mutate(i => i.Resize((int)size.Width, (int)size.Height));
                    image.Save(stream, new JpegEncoder { Quality = 90 });
                }
                stream.Position = 0;
                if (CaptureImageAvailable != null && !disposed)
                    CaptureImageAvailable(this, new ContentReadyEventArgs(stream));
                if (CaptureCompleted != null && !disposed)
                    CaptureCompleted(this, new CameraOperationCompletedEventArgs(true, null));
            });
        }

        /// <summary>
        /// Only sets the flag that stops later events; timers and tasks already started still run
        /// to their end.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }
    }

    public static class CameraVideoBrushExtensions
    {
        /// <summary>
        /// The preview takes the camera, which then initializes.
        /// </summary>
        public static void SetSource(this VideoBrush brush, PhotoCamera camera)
        {
            brush.Source = camera;
            camera.Start();
        }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;

        internal static void PressShutter()
        {
            if (ShutterKeyPressed != null)
                ShutterKeyPressed(null, EventArgs.Empty);
        }
    }

    public class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        public void Start(TimeSpan duration)
        {
            // Prints the duration instead of vibrating.
            PhoneDevice.Print("Vibrate: " + duration.TotalMilliseconds + " ms");
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// Saves pictures into the phone's Pictures folder, beside the isolated store.
    /// </summary>
    public class MediaLibrary : IDisposable
    {
        internal static string Folder
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PhoneDevice.StoreFolder).TrimEnd('/')), "Pictures"); }
        }

        /// <summary>
        /// Returns nothing, where the XNA method returns the saved Picture; File.Create overwrites
        /// a file of the same name already in the folder.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            using (var file = File.Create(Path.Combine(Folder, name)))
                source.CopyTo(file);
        }

        public void Dispose()
        {
        }
    }
}
