/*
 * Holds the shared SQLite file settings and a lazily started async value. The value's factory runs
 * once on the thread pool at first await, and later awaits reuse the same task.
 */
using SQLite;
using System.Runtime.CompilerServices;

namespace EvriRex.DataSqlLite
{
    public class AsyncLazy<T>
    {
        readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        /// <summary>
        /// Lets callers write "await x" directly; the first call starts the factory.
        /// </summary>
        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }
    }

    public static class Constants
    {
        public const string DatabaseFilename = "EvriRex.db3";
        /// <summary>
        /// Opens read-write, creates the file if it is missing, and uses SQLite's shared cache.
        /// </summary>
        public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

        public static string DatabasePath
        {
            get
            {
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, DatabaseFilename);
            }
        }
    }
}
