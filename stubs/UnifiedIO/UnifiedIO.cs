// Stand-in for the UnifiedIO asset-store plug-in: file calls with paths relative to
// Application.persistentDataPath, done with System.IO.
namespace UnifiedIO
{
    public static class File
    {
        static string Full(string path) { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, path.TrimStart('/')); }

        public static void WriteBytes(string path, byte[] data)
        {
            System.IO.Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
            System.IO.File.WriteAllBytes(Full(path), data);
        }
    }
}
