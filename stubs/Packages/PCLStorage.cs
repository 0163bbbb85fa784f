// Stand-in for the PCLStorage package: the local storage is a real folder, BELNETIX_DATA if set, else "belnetix" in the temp folder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    /// <summary>
    /// The package's file can also be deleted, renamed and moved; here it can only be opened.
    /// </summary>
    public interface IFile
    {
        string Name { get; }

        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Only creation calls exist; the package's folder can also get, list, check and delete files
    /// and folders.
    /// </summary>
    public interface IFolder
    {
        string Name { get; }

        string Path { get; }

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("BELNETIX_DATA");
                root = string.IsNullOrEmpty(root) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "belnetix") : root;
                Directory.CreateDirectory(root);
                return new LocalFolder(root);
            }
        }
    }

    internal class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }
    }

    internal class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Resolve(desiredName, option, Directory.Exists);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Resolve(desiredName, option, File.Exists);
            if (option != CreationCollisionOption.OpenIfExists || !File.Exists(path))
            {
                File.WriteAllBytes(path, Array.Empty<byte>());
            }

            return Task.FromResult<IFile>(new LocalFile(path));
        }

        /// <summary>
        /// The path for the name under the collision rule: "name (2).ext" and up for a unique
        /// name, an IOException when it must not exist yet.
        /// </summary>
        private string Resolve(string desiredName, CreationCollisionOption option, Func<string, bool> exists)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.FailIfExists && exists(path))
            {
                throw new IOException($"{path} already exists.");
            }

            var name = System.IO.Path.GetFileNameWithoutExtension(desiredName);
            var extension = System.IO.Path.GetExtension(desiredName);
            for (var number = 2; option == CreationCollisionOption.GenerateUniqueName && exists(path); number++)
            {
                path = System.IO.Path.Combine(Path, $"{name} ({number}){extension}");
            }

            return path;
        }
    }
}
