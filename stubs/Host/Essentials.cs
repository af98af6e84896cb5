// Stand-ins for the phone's Essentials services that MAUI leaves unimplemented on plain net10.0:
// secure storage in a file, the app's folders, the app package files from the output folder, and
// share and e-mail sheets that write what they would send to the console.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace Host;

public static class Essentials
{
    /// <summary>
    /// Hands the stand-ins to MAUI's internal SetDefault/SetCurrent, as a platform's own build does.
    /// </summary>
    public static void Install(string dataDirectory)
    {
        var fileSystem = new HostFileSystem(dataDirectory);
        Set(typeof(FileSystem), "SetCurrent", fileSystem);
        Set(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataDirectory, "securestorage.json")));
        Set(typeof(Share), "SetDefault", new ConsoleShare());
        Set(typeof(Email), "SetDefault", new ConsoleEmail());
    }

    static void Set(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [implementation]);

    sealed class HostFileSystem(string dataDirectory) : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(dataDirectory).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Values are kept as plain JSON text in one file, read in full and rewritten on each change,
    /// unlike MAUI's SecureStorage, which on phones keeps them encrypted through the platform's
    /// keystore or keychain.
    /// </summary>
    sealed class FileSecureStorage(string path) : ISecureStorage
    {
        readonly object gate = new();

        Dictionary<string, string> Read() => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new()
            : new();

        void Write(Dictionary<string, string> values) => File.WriteAllText(path, JsonSerializer.Serialize(values));

        public Task<string> GetAsync(string key)
        {
            lock (gate)
                return Task.FromResult(Read().GetValueOrDefault(key));
        }

        public Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        public void RemoveAll()
        {
            lock (gate)
                Write(new());
        }
    }

    sealed class ConsoleShare : IShare
    {
        public Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title} {request.Text} {request.Uri}".TrimEnd());
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[share] {request.Title} {request.File.FullPath}".Replace("[share]  ", "[share] "));
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            Console.WriteLine($"[share] {request.Title}: {string.Join(", ", request.Files.Select(f => f.FullPath))}");
            return Task.CompletedTask;
        }
    }

    sealed class ConsoleEmail : IEmail
    {
        /// <summary>
        /// Always true here, while MAUI reports whether the device can compose mail.
        /// </summary>
        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email] to {string.Join(", ", message.To)}: {message.Subject}; {message.Body}; attached: {string.Join(", ", message.Attachments.Select(a => a.FullPath))}");
            return Task.CompletedTask;
        }
    }
}
