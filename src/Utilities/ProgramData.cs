/*
 * Stores a string-to-string property bag in a hidden binary file and reads it back. Save writes
 * the entry count as an Int32, then, for each entry, the key, a bool telling whether a value
 * follows, and the value when it is not null. Load reads the same layout in the same order, so the
 * two methods must change together. Both methods swallow every exception, and Load returns null on
 * any failure, including a truncated file, rather than a partly filled bag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WpfMediaEventOrganizer.Utilities
{
    [Serializable()]
    class ProgramData
    {
        /// <summary>
        /// Callers fill and read this dictionary directly; keys can't be null, but values may be.
        /// </summary>
        public Dictionary<string, string> m_propertyBag = new Dictionary<string, string>();

        public void Save(string fileName)
        {
            Stream stream = null;
            try
            {
                string directoryPath = System.IO.Path.GetDirectoryName(fileName);
                // A bare file name has no directory part and is saved in the current folder.
                if (!String.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                stream = new FileStream(fileName, FileMode.Create);
                // The Hidden flag is added to the attributes the new file already has.
                FileAttributes attrs = File.GetAttributes(fileName);
                File.SetAttributes(fileName, attrs | FileAttributes.Hidden);
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(m_propertyBag.Count);
                foreach (KeyValuePair<string, string> entry in m_propertyBag)
                {
                    writer.Write(entry.Key);
                    // The flag lets a null value round-trip: BinaryWriter.Write(string) throws on
                    // null, and Load turns a false flag back into null.
                    writer.Write(entry.Value != null);
                    if (entry.Value != null)
                    {
                        writer.Write(entry.Value);
                    }
                }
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

        static public ProgramData Load(string fileName)
        {
            Stream stream = null;
            ProgramData ret = null;

            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader reader = new BinaryReader(stream);
                ProgramData data = new ProgramData();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    string value = reader.ReadBoolean() ? reader.ReadString() : null;
                    // Assigning through the indexer means a repeated key keeps its last value
                    // instead of throwing.
                    data.m_propertyBag[key] = value;
                }
                ret = data;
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
