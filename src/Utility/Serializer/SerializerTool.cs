using System.IO;
using System.Xml.Serialization;

namespace FennoTor.Halcon.Utility.Serializer
{
    /// <summary>
    /// Reads and writes objects as XML files.
    /// </summary>
    public static class SerializerTool
    {
        /// <summary>
        /// Reads a T from file; throws when the file is missing or cannot be read.
        /// </summary>
        public static T Get<T>(string file)
        {
            using (FileStream fs = new FileStream(LocalPath(file), FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        /// <summary>
        /// Writes obj to file, creating its folder when missing.
        /// </summary>
        public static void Set<T>(T obj, string file)
        {
            file = LocalPath(file);
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        /// <summary>
        /// The code builds Windows paths; turns their backslashes into this system's separator.
        /// </summary>
        public static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
