/*
 * Stores registration records over its own connection to the shared database file. Each save gets
 * the current time, reads return the records newest first, and deletion uses the record's key.
 */
using EvriRex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriRex.DataSqlLite
{
    public class RegisterInfoDB : IDisposable
    {
        public SQLiteAsyncConnection Database;

        public RegisterInfoDB()
        {
            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags, storeDateTimeAsTicks: true);
        }
        public async Task<List<RegisterInfo>> GetRegisterInfo()
        {
            try
            {
                var info = await Database.Table<RegisterInfo>().ToListAsync();
                // Returns null instead of an empty list when nothing is stored, and also when the
                // query fails.
                if (info?.Count > 0)
                {
                    return info.OrderByDescending(r => r.AtDateTime).ToList();

                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public async Task<int> SaveItemAsync(RegisterInfo info)
        {
            // The local time of saving is stamped here, and this is the value GetRegisterInfo
            // sorts on.
            info.AtDateTime = DateTime.Now;
            return await Database.InsertAsync(info);
        }

        public async Task<int> DeleteItemAsync(String Guid)
        {
            // Deletes the RegisterInfo row whose primary key equals the given value and returns
            // the number of rows removed.
            return await Database.DeleteAsync<RegisterInfo>(Guid);
        }

        public async void Dispose()
        {
            await Database?.CloseAsync();
        }
    }
}
