/*
 * Static helpers for photos kept in isolated storage: they map a page orientation to an angle,
 * rotate a JPEG stream by a multiple of 90 degrees and re-encode it, and load a file either as a
 * decoded bitmap or as an in-memory stream. Both loaders take an optional store. When none is
 * given, they open the application's user store, call themselves once with it and dispose it
 * afterwards. Both loaders return null for a missing file.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Timelapse2.Helpers;
using Microsoft.Phone;
using Microsoft.Phone.Controls;

namespace Timelapse2
{
    public class ImageUtilities
    {
        /// <summary>
        /// Maps each of the four named orientations to a fixed angle; any other value, such as
        /// plain Portrait or Landscape, throws.
        /// </summary>
        public static int ConvertOrientationToAngle(PageOrientation orient)
        {
            switch (orient)
            {
                case PageOrientation.PortraitUp: return -90;
                case PageOrientation.PortraitDown: return -270;
                case PageOrientation.LandscapeLeft: return 0;
                case PageOrientation.LandscapeRight: return 180;
                default: throw new ArgumentOutOfRangeException("orient");
            }
        }

        public static Stream RotateStream(Stream stream, int angle)
        {
            // Rewinds the input so decoding starts at the first byte; when no rotation is needed,
            // this same rewound stream is returned rather than a copy.
            stream.Position = 0;
            if ((angle % 90 != 0) || (angle < 0))
                throw new ArgumentException();

            // no need to modify
            if ((angle % 360) == 0)
                return stream;

            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.SetSource(stream);

            var bitmap = new WriteableBitmap(image);
            WriteableBitmap result = null;

            // Quarter and three-quarter turns swap width and height, so a 640x480 source yields a
            // 480x640 target.
            if ((angle % 180) == 0)
            {
                result = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight);
            }
            else
            {
                result = new WriteableBitmap(bitmap.PixelHeight, bitmap.PixelWidth);
            }

            // Each source pixel (x, y) is copied to its rotated spot in the row-major Pixels
            // array; for 90 degrees on a 4x3 image the result is 3 wide, so (0,0) lands at index
            // (3-0-1) + 0*3 = 2, the top-right corner.
            for (int x = 0; x < bitmap.PixelWidth; x++)
                for (int y = 0; y < bitmap.PixelHeight; y++)
                    switch (angle % 360)
                    {
                        case 90:
                            result.Pixels[(bitmap.PixelHeight - y - 1) + x * result.PixelWidth] = bitmap.Pixels[x + y * bitmap.PixelWidth];
                            break;
                        case 180:
                            result.Pixels[(bitmap.PixelWidth - x - 1) + (bitmap.PixelHeight - y - 1) * bitmap.PixelWidth] = bitmap.Pixels[x + y * bitmap.PixelWidth];
                            break;
                        case 270:
                            result.Pixels[y + (bitmap.PixelWidth - x - 1) * result.PixelWidth] = bitmap.Pixels[x + y * bitmap.PixelWidth];
                            break;
                    }

            var memoryStream = new MemoryStream();
            // Encodes at quality 100 with orientation 0; writing leaves the stream positioned at
            // its end, so readers must rewind it.
            result.SaveJpeg(memoryStream, result.PixelWidth, result.PixelHeight, 0, 100);

            return memoryStream;
        }
        
        /// <summary>
        /// Returns null when the file is missing instead of throwing. The isolated store defaults
        /// to the application's user store, which is then closed after the call.
        /// </summary>
        public static WriteableBitmap LoadBitmap(string filename, IsolatedStorageFile isoFile = null)
        {
            if (isoFile == null)
                using (isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                    return LoadBitmap(filename, isoFile);

            if (!isoFile.FileExists(filename))
                return null;

            using (var isoStream = isoFile.OpenFile(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                return PictureDecoder.DecodeJpeg(isoStream);
            }
        }

        public static MemoryStream ReadFile(string filename, IsolatedStorageFile isoFile = null)
        {
            MemoryStream ms = null;

            if (isoFile == null)
                using (isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                    return ReadFile(filename, isoFile);

            if (!isoFile.FileExists(filename))
                return ms;

            using (var isoStream = isoFile.OpenFile(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                ms = new MemoryStream();
                ms.SetLength(isoStream.Length);
                // Reads straight into the MemoryStream's buffer, which SetLength has already sized
                // to the file length, then rewinds so callers read from the start.
                isoStream.Read(ms.GetBuffer(), 0, (int)isoStream.Length);
                ms.Flush();
                ms.Position = 0;
            }

            return ms;
        }
    }
}
