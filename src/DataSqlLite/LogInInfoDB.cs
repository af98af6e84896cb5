/*
 * Keeps one stored login in the database and copies its credentials both into secure storage and
 * into static App properties. Saving replaces any earlier login, and deleting clears the session
 * and licence values.
 */
using EvriRex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriRex.DataSqlLite
{
    public class LogInInfoDB : IDisposable
    {
        public SQLiteAsyncConnection Database;

        public LogInInfoDB()
        {
            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags, storeDateTimeAsTicks: true);
        }

        public async Task<LoginInfo> GetLoginInfo()
        {
            try
            {
                return await Database.Table<LoginInfo>().FirstOrDefaultAsync();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Read errors are printed and give null, the same as when no login is stored.
                return null;
            }
        }

        /// <summary>
        /// Because of the check below, only the newest login stays in the table; when an older one
        /// exists, RemoveAll clears every key in secure storage, not just the login keys.
        /// </summary>
        public async Task<int> SaveItemAsync(LoginInfo info)
        {
            //delete when new login
            if ((await GetLoginInfo()) != null)
            {
                SecureStorage.Default.RemoveAll();
                await Database.DeleteAllAsync<LoginInfo>();
            }

            await SecureStorage.Default.SetAsync("RegisterGuid", info.RegisterGuid);
            await SecureStorage.Default.SetAsync("UserName", info.UserName);
            await SecureStorage.Default.SetAsync("Password", info.Password);

            await SecureStorage.Default.SetAsync("SessionToken", info.SessionToken);
            // The App values are set before the row is inserted, so they hold the new login even
            // if the insert fails.
            App.UserName = info.UserName;
            App.Password = info.Password;
            App.RegisterGuid = info.RegisterGuid;
            App.SessionToken = info.SessionToken;

            return await Database.InsertAsync(info);

        }

        /// <summary>
        /// Removes the licence and session keys and resets the matching App values, but leaves the
        /// UserName and Password keys in secure storage.
        /// </summary>
        public async Task<int> DeleteItemAsync()
        {
            SecureStorage.Default.Remove("EndDate");
            SecureStorage.Default.Remove("RegisterGuid");
            SecureStorage.Default.Remove("WorkersCount");
            SecureStorage.Default.Remove("SessionToken");

            App.RegisterGuid = null;
            App.LicenceEndDate = default(DateTime);
            App.WorkerCount = 0;
            App.SessionToken = null;

            return await Database.DeleteAllAsync<LoginInfo>();

        }


        public async void Dispose()
        {
            await Database?.CloseAsync();
        }
    }
}
