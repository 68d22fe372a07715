using System;
using System.Drawing;
using System.Globalization;

namespace WpfMediaEventOrganizer.Media.Photo
{
    /// <summary>
    /// Reads the EXIF data of an image file. The file is opened only when a value is asked for,
    /// so creating one costs nothing.
    /// </summary>
    public class ExifMetadata
    {
        // EXIF DateTimeOriginal, ASCII "yyyy:MM:dd HH:mm:ss"
        private const int DATE_TIME_ORIGINAL = 0x9003;

        private Uri m_imageUri;

        public ExifMetadata(Uri imageUri)
        {
            m_imageUri = imageUri;
        }

        /// <summary>
        /// The date the picture was taken, or null when the image has no such tag or it does not
        /// parse. A file that is not an image throws.
        /// </summary>
        public DateTime? DateImageTaken
        {
            get
            {
                using (Image image = Image.FromFile(m_imageUri.LocalPath))
                {
                    if (Array.IndexOf(image.PropertyIdList, DATE_TIME_ORIGINAL) < 0)
                    {
                        return null;
                    }

                    byte[] value = image.GetPropertyItem(DATE_TIME_ORIGINAL).Value;
                    string text = System.Text.Encoding.ASCII.GetString(value).TrimEnd('\0', ' ');
                    DateTime date;
                    if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        return date;
                    }
                    return null;
                }
            }
        }
    }
}
