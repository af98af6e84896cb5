/*
 * Reads and writes Employee rows over its own connection to the shared database file, with
 * DateTime values stored as ticks. Most reads catch exceptions, print the message and return 0 or
 * null, so callers cannot tell an error from an empty result.
 */
using EvriRex.Models;
using SQLite;

namespace EvriRex.DataSqlLite
{
    public class EmployeesDb : IDisposable
    {
        public SQLiteAsyncConnection Database;

        public EmployeesDb()
        {
            
                Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags, storeDateTimeAsTicks: true);
            
        }

        public async Task<int> TotalEmployeesCount()
        {
            try
            {
                return await Database.Table<Employee>().CountAsync();
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);

                return 0;
            }
        }
        public async Task<bool> UpdateCurrentWeekNumberName(string Afm, int WeekNumber, string WeekName)
        {
            // Parameters are bound in order to the placeholders, and LastUpdateDate is set to
            // today so the next A/B week difference is counted from this week.
            var result = await Database.ExecuteAsync("update Employee set CurrentWeekNumber=?,CurrentScheduleName=?,LastUpdateDate=? where AFM=?", new object[]
            {
                WeekNumber, WeekName,DateTime.Today,Afm
            });


            // False means no employee row matched the given Afm.
            return result > 0;

        }

        public async Task<Employee> GetEmployeeByAfm(string afm)
        {
            try
            {
                // Returns null both when no employee has that AFM and when the query fails.
                return await Database.Table<Employee>().Where(e => e.AFM == afm).FirstOrDefaultAsync();

            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);

                return null;
            }
        }


        public async Task<List<Employee>> GetEmployeesList()
        {
            try
            {
                var employees = await Database.Table<Employee>().ToListAsync();
                // An empty table gives null rather than an empty list; otherwise employees are
                // sorted by Name.
                if (employees?.Count > 0)
                {
                    return employees.OrderBy(w => w.Name).ToList();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);

                return null;
            }

        }





        /// <summary>
        /// Inserts when no row has the same AFM and updates otherwise, returning the number of rows
        /// affected.
        /// </summary>
        public async Task<int> SaveItemAsync(Employee info)
        {

            var item = await Database.Table<Employee>().Where(w => w.AFM == info.AFM).FirstOrDefaultAsync();
            if (item == null)
                return await Database.InsertAsync(info);
            else
                return await Database.UpdateAsync(info);


        }



        public async Task<int> DeleteItemAsync(Employee info)
        {
            return await Database.DeleteAsync(info);

        }


        public async void Dispose()
        {
            await Database?.CloseAsync();
        }
    }
}
