using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace jalneRo.DB
{
    /// <summary>
    /// One SQLite file in the app's data folder: $WORKORDER_DATA when set, else the local
    /// application data folder. The bundled SQLite build (e_sqlite3) cannot encrypt, so the key is
    /// not used.
    /// </summary>
    public class SQLiteDatabase
    {
        SQLiteAsyncConnection Connection { get; set; }

        public bool IsInitialized { get; private set; }

        static string DataFolder => Environment.GetEnvironmentVariable("WORKORDER_DATA") is { Length: > 0 } folder
            ? folder : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public void InitDB(string name, string key)
        {
            Directory.CreateDirectory(DataFolder);
            Connection = new SQLiteAsyncConnection(Path.Combine(DataFolder, name));
        }

        public async Task InitializeAsync(Type[] tables)
        {
            await Connection.CreateTablesAsync(CreateFlags.None, tables);
            IsInitialized = true;
        }

        public CRUD<T> InitCRUD<T>() where T : new() => new CRUD<T>(Connection);

        /// <summary>
        /// Adds the column unless the table has it already, so it can run on every start.
        /// </summary>
        public async Task AlterTable(AlterModel alter)
        {
            var columns = await Connection.GetTableInfoAsync(alter.TableName);
            if (columns.Any(column => column.Name == alter.ColumnName))
                return;

            // DDL takes no bound values; names are quoted and the default is a 0/1 literal.
            await Connection.ExecuteAsync($"ALTER TABLE \"{alter.TableName.Replace("\"", "\"\"")}\" ADD COLUMN " +
                $"\"{alter.ColumnName.Replace("\"", "\"\"")}\" INTEGER{(alter.NotNull ? " NOT NULL" : "")} DEFAULT {(alter.DefaultValue ? 1 : 0)}");
        }
    }
}
