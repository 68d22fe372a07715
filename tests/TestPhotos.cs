using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WpfMediaEventOrganizer.Organizer;
using Xunit;

// Organize and Event keep their tables and indexes in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfMediaEventOrganizer.Tests
{
    /// <summary>
    /// Writes small JPEG photos with an EXIF date taken into a temp folder, and resets the
    /// static state that the program keeps between scans.
    /// </summary>
    static class TestPhotos
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "meo-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A 16x16 JPEG; with a date, an APP1 "Exif" segment holding DateTimeOriginal follows SOI.
        /// </summary>
        public static string Write(string folder, string name, DateTime? taken)
        {
            Directory.CreateDirectory(folder);
            byte[] jpeg;
            using (Bitmap bitmap = new Bitmap(16, 16))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }

            string fileName = Path.Combine(folder, name);
            using (FileStream file = new FileStream(fileName, FileMode.Create))
            {
                file.Write(jpeg, 0, 2);
                if (taken.HasValue)
                {
                    byte[] app1 = ExifSegment(taken.Value);
                    file.Write(app1, 0, app1.Length);
                }
                file.Write(jpeg, 2, jpeg.Length - 2);
            }
            return fileName;
        }

        private static byte[] ExifSegment(DateTime taken)
        {
            // Little-endian TIFF: IFD0 at 8 points to the Exif IFD at 26, whose one entry is
            // DateTimeOriginal, 20 ASCII bytes at 44.
            MemoryStream tiff = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tiff);
            writer.Write(Encoding.ASCII.GetBytes("II"));
            writer.Write((ushort)42);
            writer.Write(8);
            writer.Write((ushort)1);
            writer.Write((ushort)0x8769);
            writer.Write((ushort)4);
            writer.Write(1);
            writer.Write(26);
            writer.Write(0);
            writer.Write((ushort)1);
            writer.Write((ushort)0x9003);
            writer.Write((ushort)2);
            writer.Write(20);
            writer.Write(44);
            writer.Write(0);
            writer.Write(Encoding.ASCII.GetBytes(taken.ToString("yyyy:MM:dd HH:mm:ss") + "\0"));
            writer.Flush();

            byte[] body = tiff.ToArray();
            int length = 2 + 6 + body.Length;
            MemoryStream segment = new MemoryStream();
            segment.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
            segment.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
            segment.Write(body, 0, body.Length);
            return segment.ToArray();
        }

        /// <summary>
        /// A worker as the window sets it up: progress is reported, nothing listens.
        /// </summary>
        public static BackgroundWorker Worker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            return worker;
        }

        /// <summary>
        /// Puts the static tables back as the program starts with them.
        /// </summary>
        public static void Reset()
        {
            Organize.DEFAULT_GAPS = new TimeSpan[] { TimeSpan.FromDays(4), TimeSpan.FromDays(1), TimeSpan.Zero,
                TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero };
            Organize.DEFAULT_TITLE = new string[] { "Root", "Event", "Day", "Hour", "Min", "Second" };
            Event.ResetInstance();
            Event.s_paths.Clear();
            Event.s_ignored.Clear();
        }

        /// <summary>
        /// The tree as the window names it, each group's children in brackets.
        /// </summary>
        public static string Describe(Event eventData)
        {
            StringBuilder text = new StringBuilder();
            foreach (Event child in eventData)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                text.Append(child.Name);
                if (child.Count > 0)
                {
                    text.Append('(').Append(Describe(child)).Append(')');
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The names of all photos under an event, in tree order.
        /// </summary>
        public static string PhotoNames(Event eventData)
        {
            StringBuilder text = new StringBuilder();
            foreach (string fileName in eventData.addFilePaths())
            {
                text.Append(text.Length > 0 ? " " : "").Append(Path.GetFileName(fileName));
            }
            return text.ToString();
        }
    }
}
