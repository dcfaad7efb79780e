/*
 * Turns a bound Photo into a BitmapImage loaded from the thumbnail path it names in isolated
 * storage. A null photo, an empty path or a missing file each yield an empty BitmapImage rather
 * than null, so the bound image just shows nothing.
 */
using System;
using System.Windows.Data;
using Timelapse2.Model;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.Media;
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Helpers.Convertors
{
    public class PhotoToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a Photo makes this cast throw; only a null value reaches the
            // empty-image return below.
            Photo p = (Photo)value;
            BitmapImage bi = new BitmapImage();

            if (p == null || string.IsNullOrEmpty(p.Thumbnail))
            {
                return bi;
            }

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(p.Thumbnail))
                {
                    return bi;
                }
                using (var fileStream = store.OpenFile(p.Thumbnail, FileMode.Open, FileAccess.Read))
                    bi.SetSource(fileStream);
            }

            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "not implemented";
        }
    }

}
