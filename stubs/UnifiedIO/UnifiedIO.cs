// Stand-in for the UnifiedIO asset-store plug-in: file calls with paths relative to
// Application.persistentDataPath, done with System.IO.
namespace UnifiedIO
{
    public static class File
    {
        internal static string Full(string path) { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, path.TrimStart('/')); }

        public static void WriteBytes(string path, byte[] data)
        {
            System.IO.Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
            System.IO.File.WriteAllBytes(Full(path), data);
        }

        public static byte[] ReadBytes(string path) { return System.IO.File.ReadAllBytes(Full(path)); }

        public static void Delete(string path) { System.IO.File.Delete(Full(path)); }
    }

    public static class Directory
    {
        /// <summary>The names of the files in that folder, relative to it.</summary>
        public static string[] EnumerateFiles(string path)
        {
            string full = File.Full(path);
            if (!System.IO.Directory.Exists(full)) return new string[0];
            return System.Array.ConvertAll(System.IO.Directory.GetFiles(full), System.IO.Path.GetFileName);
        }
    }
}
