/*
 * Writes and reads a hidden marker file whose only content is the class name, written by
 * BinaryWriter as a length-prefixed string. Load returns a new instance only when the first string
 * read matches that name; otherwise it returns null. Both methods swallow every exception, so a
 * failed save leaves no sign and a failed load returns null.
 */
using System;
using System.IO;

namespace WpfMediaEventOrganizer.Utilities
{
    [Serializable()]
    class LicenseData
    {
        public void Save(string fileName)
        {
            Stream stream = null;
            try
            {
                if (File.Exists(fileName))
                {
                    // Any existing file, which may be hidden from an earlier save, is removed
                    // before a new one is created.
                    File.Delete(fileName);
                }
                stream = new FileStream(fileName, FileMode.Create);
                FileAttributes attrs = File.GetAttributes(fileName);
                File.SetAttributes(fileName, attrs | FileAttributes.Hidden);
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(typeof(LicenseData).Name);
                writer.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        static public LicenseData Load(string fileName)
        {
            Stream stream = null;
            LicenseData ret = null;

            try
            {
                // FileShare.None keeps other opens out while the marker is read.
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader reader = new BinaryReader(stream);
                if (reader.ReadString() == typeof(LicenseData).Name)
                {
                    ret = new LicenseData();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return ret;
        }
    }
}
