using System.Threading.Tasks;
using SQLite;

namespace jalneRo.DB
{
    /// <summary>
    /// Row operations on the table mapped from T, keyed by its primary key.
    /// </summary>
    public class CRUD<T> where T : new()
    {
        readonly SQLiteAsyncConnection connection;

        public CRUD(SQLiteAsyncConnection connection) => this.connection = connection;

        /// <summary>
        /// Null when no row has the key.
        /// </summary>
        public Task<T> GetData(object key) => connection.FindAsync<T>(key);

        public Task<int> InsertOne(T item, bool replace = false) => replace ? connection.InsertOrReplaceAsync(item) : connection.InsertAsync(item);

        /// <summary>
        /// The row as read back after the insert.
        /// </summary>
        public async Task<T> InsertAndReturn(T item, bool replace = false)
        {
            await InsertOne(item, replace);
            var mapping = await connection.GetMappingAsync<T>();
            return await GetData(mapping.PK.GetValue(item));
        }

        public Task<int> UpdateOne(T item) => connection.UpdateAsync(item);

        public Task<int> DeleteAll() => connection.DeleteAllAsync<T>();

        public Task<int> DeleteByKey(object key) => connection.DeleteAsync<T>(key);
    }
}
