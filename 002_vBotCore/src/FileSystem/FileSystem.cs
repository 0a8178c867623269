using System.Drawing;
using System.IO;
using System.Linq;
using vBot.FileSystem.IO;

namespace vBot.FileSystem
{
    /// <summary>
    /// The game client's files. The client keeps them in archives; here they are read from a plain
    /// folder that holds the same paths (backslash or slash, any letter case), for example
    /// <c>server_dep\silkroad\textdata\itemdata.txt</c> or <c>icon\skill\a.png</c>.
    /// </summary>
    public interface IFileSystem
    {
        bool TryGetFile(string path, out IFile file);
        bool TryGetFolder(string path, out IFolder folder);
        IFile GetFile(string path);
        bool GetFileAtPath(string path, out IFile file);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        IFolder[] Folders { get; }
        IFile[] Files { get; }
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        FileReader OpenRead();
    }

    /// <summary>
    /// The client's file system the reference data, icons and minimap are read from; set when the
    /// reference data loads from the profile's client folder.
    /// </summary>
    public static class FileSystemRegistry
    {
        public static IFileSystem Base { get; set; }
    }

    /// <summary>
    /// A plain folder standing for the client's archives. Paths are relative to the folder and
    /// matched without regard to letter case, as the archives do.
    /// </summary>
    public sealed class FolderFileSystem : IFileSystem
    {
        public FolderFileSystem(string root) => Root = System.IO.Path.GetFullPath(root);

        public string Root { get; }

        public bool TryGetFile(string path, out IFile file)
        {
            string full = Resolve(path);
            file = full != null && File.Exists(full) ? new FolderFile(this, full) : null;
            return file != null;
        }

        public bool TryGetFolder(string path, out IFolder folder)
        {
            string full = Resolve(path);
            folder = full != null && Directory.Exists(full) ? new FolderEntry(this, full) : null;
            return folder != null;
        }

        public IFile GetFile(string path) => TryGetFile(path, out IFile file) ? file : null;

        public bool GetFileAtPath(string path, out IFile file) => TryGetFile(path, out file);

        internal string RelativePath(string full) => full.Length <= Root.Length ? string.Empty : full.Substring(Root.Length + 1).Replace(System.IO.Path.DirectorySeparatorChar, '\\');

        /// <summary>
        /// Walks the path one part at a time, taking the entry whose name matches ignoring case.
        /// </summary>
        private string Resolve(string path)
        {
            string current = Root;
            foreach (string part in (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(current))
                    return null;
                current = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(System.IO.Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                    return null;
            }
            return current;
        }

        private sealed class FolderEntry : IFolder
        {
            private readonly FolderFileSystem _fs;
            private readonly string _full;

            public FolderEntry(FolderFileSystem fs, string full) { _fs = fs; _full = full; }

            public string Name => System.IO.Path.GetFileName(_full);
            public string Path => _fs.RelativePath(_full);
            public IFolder[] Folders => Directory.GetDirectories(_full).Select(d => (IFolder)new FolderEntry(_fs, d)).ToArray();
            public IFile[] Files => Directory.GetFiles(_full).Select(f => (IFile)new FolderFile(_fs, f)).ToArray();
        }

        private sealed class FolderFile : IFile
        {
            private readonly FolderFileSystem _fs;
            private readonly string _full;

            public FolderFile(FolderFileSystem fs, string full) { _fs = fs; _full = full; }

            public string Name => System.IO.Path.GetFileName(_full);
            public string Path => _fs.RelativePath(_full);
            public FileReader OpenRead() => new FileReader(_full);
        }
    }

    /// <summary>
    /// The other names callers read a file's content by.
    /// </summary>
    public static class FileExtensions
    {
        public static Stream GetData(this IFile file) => file.OpenRead();

        public static Stream GetFileStream(this IFile file) => file.OpenRead();

        /// <summary>
        /// Decodes the file as an image (PNG, BMP, JPEG, GIF); null when it is not one.
        /// </summary>
        public static Image ToImage(this IFile file)
        {
            try
            {
                using var reader = file.OpenRead();
                using var ms = new MemoryStream(reader.ReadAllBytes());
                using var image = Image.FromStream(ms);
                return new Bitmap(image);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace vBot.FileSystem.IO
{
    public interface IFileReader : IDisposable
    {
        byte[] ReadAllBytes();
    }

    /// <summary>
    /// A read-only stream over one client file.
    /// </summary>
    public sealed class FileReader : FileStream, IFileReader
    {
        public FileReader(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
        {
        }

        public byte[] ReadAllBytes()
        {
            using var ms = new MemoryStream();
            CopyTo(ms);
            return ms.ToArray();
        }
    }
}
