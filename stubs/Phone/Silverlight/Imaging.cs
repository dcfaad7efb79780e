// Stand-in for Silverlight's System.Windows.Media.Imaging and the phone's JPEG extensions (SaveJpeg, LoadJpeg,
// PictureDecoder): pixels are premultiplied ARGB ints; decoding and encoding hand on to ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        BackgroundCreation = 16
    }

    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        internal int[] Data = new int[0];

        /// <summary>
        /// Decodes the stream's whole content, wherever its position stands.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek)
                streamSource.Position = 0;
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(streamSource))
                FromImage(image);
        }

        internal void FromImage(Image<Rgba32> image)
        {
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            Data = new int[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    var p = image[x, y];
                    Data[x + y * image.Width] = (p.A << 24) | (p.R * p.A / 255 << 16) | (p.G * p.A / 255 << 8) | (p.B * p.A / 255);
                }
        }

        internal Image<Rgba32> ToImage()
        {
            var image = new Image<Rgba32>(Math.Max(PixelWidth, 1), Math.Max(PixelHeight, 1));
            for (int y = 0; y < PixelHeight; y++)
                for (int x = 0; x < PixelWidth; x++)
                {
                    int v = Data[x + y * PixelWidth], a = (v >> 24) & 255;
                    Func<int, byte> un = c => (byte)(a == 0 ? 0 : Math.Min(255, c * 255 / a));
                    image[x, y] = new Rgba32(un((v >> 16) & 255), un((v >> 8) & 255), un(v & 255), (byte)a);
                }
            return image;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// An image of the install folder.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // The image is read at once, and only through Application.GetResourceStream.
            // Silverlight's BitmapImage loads its image later and can also fetch it from a web
            // address.
            var resource = Application.GetResourceStream(uriSource);
            if (resource != null)
                SetSource(resource.Stream);
        }

        public Uri UriSource { get; set; }
        /// <summary>
        /// The stub's loading never consults this value. In Silverlight it decides whether creation
        /// is delayed or done in the background.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Data = (int[])source.Data.Clone();
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Data = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels
        {
            get { return Data; }
        }

        /// <summary>
        /// This does nothing here. In Silverlight, Invalidate makes the bitmap redraw with the
        /// changed Pixels.
        /// </summary>
        public void Invalidate()
        {
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Encodes the bitmap as a JPEG at the target size and quality.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var image = bitmap.ToImage())
            {
                image.Mutate(i => i.Resize(targetWidth, targetHeight));
                image.Save(targetStream, new JpegEncoder { Quality = quality });
            }
        }

        /// <summary>
        /// Decodes a JPEG into the bitmap, which takes its size.
        /// </summary>
        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(sourceStream, new JpegDecoder()))
                bitmap.FromImage(image);
        }
    }
}

namespace Microsoft.Phone
{
    using System.Windows.Media.Imaging;

    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var bitmap = new WriteableBitmap(0, 0);
            bitmap.LoadJpeg(source);
            return bitmap;
        }
    }
}
