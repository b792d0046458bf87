namespace SQLiteXM
{
    /// <summary>
    /// Creates the tables of the parsed schema in the default database where they are missing.
    /// </summary>
    public static class SxmInit
    {
        public static void initialize()
        {
            using (SxmTransaction schemaTransaction = new SxmTransaction((string)null))
            {
                foreach (string createStatement in ProcessSQLStatements.schemaStatements())
                {
                    schemaTransaction.executeSql(createStatement, null);
                }
                schemaTransaction.commitTransaction();
            }
        }
    }
}
