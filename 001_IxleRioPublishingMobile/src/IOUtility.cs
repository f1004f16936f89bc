/*
 * Helpers for file paths and binary padding. Relative paths are resolved against the folder of the
 * running assembly, and PadBytes pads a stream to a byte boundary.
 */
using System.IO;
using System.Reflection;

namespace IxleRio.Publishing.Mobile
{
    internal static class IOUtility
    {
        private static string _currentAssemblyPath;

        static IOUtility()
        {
            // Found once, when the class is first used, and reused for every later call.
            _currentAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string ResolvePath(string path)
        {
            // Rooted paths are returned unchanged; relative ones are combined and normalised, so
            // "..\x" climbs out of the assembly folder.
            if (Path.IsPathRooted(path))
                return path;
            
            return Path.GetFullPath(Path.Combine(_currentAssemblyPath, path));
        }

        public static void PadBlock(BinaryWriter writer)
        {
            PadBytes(writer, 4, 0);
        }

        public static void PadBytes(BinaryWriter writer, int multiple, byte padding)
        {
            // Pads by the stream's length, not its position. With length 10 and multiple 4 this
            // gives (4-2)%4 = 2 bytes; with length 8 it gives (4-0)%4 = 0.
            int paddingCount = (int)((multiple - writer.BaseStream.Length % multiple) % multiple);
            while (paddingCount-- > 0)
            {
                writer.Write(padding);
            }
        }
    }
}
