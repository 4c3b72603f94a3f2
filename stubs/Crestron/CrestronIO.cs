// Stand-in for the Crestron SDK (Crestron.SimplSharp.CrestronIO): only the members this project
// calls, handed on to System.IO. The enums keep System.IO's values.
namespace Crestron.SimplSharp.CrestronIO
{
    public enum FileMode
    {
        Create = 2
    }

    public enum FileAccess
    {
        Write = 2
    }

    public enum FileShare
    {
        None = 0
    }

    public static class File
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static StreamReader OpenText(string path)
        {
            return new StreamReader(path);
        }

        public static FileStream OpenRead(string path)
        {
            return new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, (System.IO.FileMode)mode, (System.IO.FileAccess)access, (System.IO.FileShare)share);
        }

        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            System.IO.File.Copy(sourceFileName, destFileName, overwrite);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }

    public static class Path
    {
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;

        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }
    }

    public static class Directory
    {
        /// <summary>The current directory; the host makes user/JanusPersist beneath it.</summary>
        public static string GetApplicationRootDirectory()
        {
            return System.IO.Directory.GetCurrentDirectory();
        }
    }

    public class FileStream : System.IO.FileStream
    {
        public FileStream(string path, FileMode mode, FileAccess access)
            : base(path, (System.IO.FileMode)mode, (System.IO.FileAccess)access)
        {
        }

        internal FileStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
            : base(path, mode, access, share)
        {
        }
    }

    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string fileName)
        {
            _info = new System.IO.FileInfo(fileName);
        }

        public long Length
        {
            get { return _info.Length; }
        }
    }

    public class StreamReader : System.IO.StreamReader
    {
        internal StreamReader(string path)
            : base(path)
        {
        }
    }

    public class StreamWriter : System.IO.StreamWriter
    {
        public StreamWriter(FileStream stream)
            : base(stream)
        {
        }
    }
}
