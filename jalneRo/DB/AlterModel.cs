namespace jalneRo.DB
{
    /// <summary>
    /// A boolean column to add to an existing table.
    /// </summary>
    public class AlterModel
    {
        public string TableName { get; }
        public string ColumnName { get; }
        public bool NotNull { get; }
        public bool DefaultValue { get; }

        public AlterModel(string tableName, string columnName, bool notNull, bool defaultValue)
        {
            TableName = tableName;
            ColumnName = columnName;
            NotNull = notNull;
            DefaultValue = defaultValue;
        }
    }
}
