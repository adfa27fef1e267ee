// Stand-in for PCLStorage (not served here): the app's local storage as real files under a folder that the host
// or a test chooses (FileSystem.UseFolder).
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> GetFileAsync(string name);
    }

    public interface IFile
    {
        string Path { get; }
        Task DeleteAsync();
    }

    public sealed class FileSystem : IFileSystem
    {
        readonly string root;
        FileSystem(string root) { this.root = root; }

        public static IFileSystem Current { get; private set; } = new FileSystem(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BuckShotStorage"));
        public IFolder LocalStorage => new Folder(root);

        public static void UseFolder(string path) => Current = new FileSystem(path);

        sealed class Folder : IFolder
        {
            readonly string path;
            public Folder(string path) { this.path = path; Directory.CreateDirectory(path); }

            public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
            {
                // The collision option is ignored and an existing folder is always opened, where
                // PCLStorage's ReplaceExisting replaces it.
                return Task.FromResult<IFolder>(new Folder(System.IO.Path.Combine(path, desiredName)));
            }

            public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
            {
                var file = new File(System.IO.Path.Combine(path, desiredName));
                if (option == CreationCollisionOption.ReplaceExisting || !System.IO.File.Exists(file.Path))
                    System.IO.File.WriteAllText(file.Path, "");
                return Task.FromResult<IFile>(file);
            }

            public Task<ExistenceCheckResult> CheckExistsAsync(string name)
            {
                var full = System.IO.Path.Combine(path, name);
                return Task.FromResult(System.IO.File.Exists(full) ? ExistenceCheckResult.FileExists
                    : Directory.Exists(full) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
            }

            public Task<IFile> GetFileAsync(string name)
            {
                var full = System.IO.Path.Combine(path, name);
                if (!System.IO.File.Exists(full))
                    throw new FileNotFoundException("No file " + full);
                return Task.FromResult<IFile>(new File(full));
            }
        }

        sealed class File : IFile
        {
            public File(string path) { Path = path; }
            public string Path { get; }

            public Task DeleteAsync()
            {
                System.IO.File.Delete(Path);
                return Task.CompletedTask;
            }
        }
    }

    public static class FileExtensions
    {
        public static Task<string> ReadAllTextAsync(this IFile file) => Task.FromResult(File.ReadAllText(file.Path));

        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            File.WriteAllText(file.Path, contents);
            return Task.CompletedTask;
        }
    }
}
