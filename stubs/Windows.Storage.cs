/*
 * Stand-in for the Windows Runtime's Windows.Storage: the app's settings and local folder, and the
 * files and folders of the installed package, kept on the local file system through .NET. Every
 * operation has completed when it returns; a missing file or folder fails with
 * FileNotFoundException, and a name may hold '\' between folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static readonly ApplicationData current = new ApplicationData();

        public static ApplicationData Current { get { return current; } }

        /// <summary>
        /// These values live only in memory for the running process. Windows keeps local settings
        /// between runs of the app.
        /// </summary>
        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();

        public StorageFolder LocalFolder
        {
            // The local folder is a LocalState folder beside the program, created if missing on
            // each read. Windows places it in the package's per-user data folder.
            get { return new StorageFolder(Directory.CreateDirectory(IOPath.Combine(AppContext.BaseDirectory, "LocalState")).FullName); }
        }
    }

    public sealed class ApplicationDataContainer
    {
        public IPropertySet Values { get; } = new PropertySet();
    }

    // A key that was never set reads null, as in the Windows Runtime's property sets.
    internal sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
        object IDictionary<string, object>.this[string key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { this[key] = value; }
        }
    }

    public enum CreationCollisionOption { OpenIfExists = 3 }

    public enum NameCollisionOption { ReplaceExisting = 1 }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name { get { return IOPath.GetFileName(IOPath.TrimEndingDirectorySeparator(Path)); } }

        private string pathOf(string name)
        {
            return IOPath.Combine(Path, name.Replace('\\', IOPath.DirectorySeparatorChar));
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return TaskAsyncOperation<StorageFile>.completed(() =>
            {
                string path = pathOf(name);
                if (!File.Exists(path))
                    throw new FileNotFoundException("The file was not found.", path);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return TaskAsyncOperation<StorageFolder>.completed(() =>
            {
                string path = pathOf(name);
                if (!Directory.Exists(path))
                    throw new FileNotFoundException("The folder was not found.", path);
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string name, CreationCollisionOption options)
        {
            return TaskAsyncOperation<StorageFile>.completed(() =>
            {
                string path = pathOf(name);
                new FileStream(path, FileMode.OpenOrCreate).Dispose();
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption options)
        {
            return TaskAsyncOperation<StorageFolder>.completed(() => new StorageFolder(Directory.CreateDirectory(pathOf(name)).FullName));
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return TaskAsyncOperation<IReadOnlyList<StorageFile>>.completed(() => Directory.GetFiles(Path).Select(path => new StorageFile(path)).ToList());
        }

        public IAsyncOperation<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            return TaskAsyncOperation<IReadOnlyList<StorageFolder>>.completed(() => Directory.GetDirectories(Path).Select(path => new StorageFolder(path)).ToList());
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name { get { return IOPath.GetFileName(Path); } }

        public string FileType { get { return IOPath.GetExtension(Path); } }

        public IAsyncAction RenameAsync(string desiredName, NameCollisionOption option)
        {
            return TaskAsyncOperation<bool>.completed(() =>
            {
                File.Move(Path, IOPath.Combine(IOPath.GetDirectoryName(Path), desiredName), true);
                return true;
            });
        }

        public IAsyncAction DeleteAsync()
        {
            return TaskAsyncOperation<bool>.completed(() =>
            {
                File.Delete(Path);
                return true;
            });
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return TaskAsyncOperation<BasicProperties>.completed(() => new BasicProperties((ulong)new FileInfo(Path).Length));
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<IList<string>> ReadLinesAsync(StorageFile file, Streams.UnicodeEncoding encoding)
        {
            return TaskAsyncOperation<IList<string>>.completed(() => File.ReadAllLines(file.Path, Encoding.UTF8));
        }

        public static IAsyncOperation<string> ReadTextAsync(StorageFile file)
        {
            return TaskAsyncOperation<string>.completed(() => File.ReadAllText(file.Path));
        }

        public static IAsyncAction AppendTextAsync(StorageFile file, string contents)
        {
            return TaskAsyncOperation<bool>.completed(() =>
            {
                File.AppendAllText(file.Path, contents);
                return true;
            });
        }

        public static IAsyncOperation<IBuffer> ReadBufferAsync(StorageFile file)
        {
            return TaskAsyncOperation<IBuffer>.completed(() => new Streams.Buffer(File.ReadAllBytes(file.Path)));
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size)
        {
            Size = size;
        }

        public ulong Size { get; }
    }
}

namespace Windows.Storage.Streams
{
    public enum UnicodeEncoding { Utf8 = 0 }

    public interface IBuffer { }

    // The bytes of a buffer; CryptographicBuffer reads and makes them.
    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] data;

        internal Buffer(byte[] data)
        {
            this.data = data;
        }
    }
}
