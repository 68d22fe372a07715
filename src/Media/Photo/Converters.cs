using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows;
using WpfMediaEventOrganizer.Media.Photo;

namespace WpfMediaEventOrganizer.Media.Photo
{
    public class PhotoSizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Formats the width and height as "WxH"; a missing value gives an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == null || values[1] == null)
            {
                return String.Empty;
            }
            else
            {
                return String.Format("{0}x{1}", values[0], values[1]);
            }
        }

        /// <summary>
        /// Expects "WxH" with unsigned integers on both sides; any other text makes Parse throw.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((string)value == String.Empty)
            {
                return new Object[2];
            }

            string[] splitValues = ((string)value).Split('x');

            return new Object[] { UInt32.Parse(splitValues[0]), UInt32.Parse(splitValues[1]) };
        }
    }
    /// <summary>
    /// The Bitmap is an unmanaged resource is it is based on the Windows Bitmap which is a GDI object
    /// http://www.codeproject.com/KB/WPF/Bitmap_to_ImageSource.aspx
    /// </summary>
    public class BitmapConverter : IValueConverter
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Each call creates a new GDI bitmap handle from the Bitmap to build the WPF source and
        /// frees it once the source holds its own copy; non-Bitmap input yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Bitmap bitmap = (value as Bitmap);
            if (bitmap != null)
            {
                BitmapSource thumbBitmap = null;
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    thumbBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
                return thumbBitmap;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
