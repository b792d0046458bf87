/*
 * Before use, a caller must make a DatabaseDescriptor and run ProcessSQLStatements.Parse, since
 * the constructor and each execute method look them up. The constructor opens the connection and
 * begins the transaction, and every command made later joins it. Each execute method fetches its
 * SQL by name and passes it through createCommand, which numbers the placeholders and binds the
 * values. executeQuery replaces the rows that getAllRows returns. The work ends with
 * commitTransaction and then Dispose, the order SxmInit follows in its using block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SQLiteXM
{
    /// <summary>
    /// One transaction on a database (null means the default database), through
    /// Microsoft.Data.Sqlite. Named statements run with their values bound by position. Disposing
    /// without commitTransaction rolls back. Rows of the last query come back keyed by column name:
    /// integers as Int64, NULL as DBNull, columns declared BOOLEAN as bool.
    /// </summary>
    public class SxmTransaction : IDisposable
    {
        private SqliteConnection connection;
        private SqliteTransaction transaction;
        private List<Hashtable> rows = new List<Hashtable>();

        public SxmTransaction(string descriptorName)
        {
            // A null name gives the descriptor made last. A name that was never registered throws
            // KeyNotFoundException from the dictionary lookup, before any connection is opened.
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabaseDescriptor.find(descriptorName).filePath }.ToString());
            connection.Open();
            transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// Insert, update and delete take the same path and differ only in name. A statement name
        /// that was not parsed throws KeyNotFoundException.
        /// </summary>
        public void executeInsert(string statementName, ArrayList parameterValues)
        {
            executeSql(ProcessSQLStatements.find(statementName), parameterValues);
        }

        public void executeUpdate(string statementName, ArrayList parameterValues)
        {
            executeSql(ProcessSQLStatements.find(statementName), parameterValues);
        }

        public void executeDelete(string statementName, ArrayList parameterValues)
        {
            executeSql(ProcessSQLStatements.find(statementName), parameterValues);
        }

        public void executeQuery(string statementName, ArrayList parameterValues)
        {
            using (SqliteCommand command = createCommand(ProcessSQLStatements.find(statementName), parameterValues))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                List<Hashtable> result = new List<Hashtable>();
                while (reader.Read())
                {
                    Hashtable row = new Hashtable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        if (value is long && string.Equals(reader.GetDataTypeName(i), "BOOLEAN", StringComparison.OrdinalIgnoreCase))
                            value = (long)value != 0;
                        // Two columns with the same name or alias share one key, so the later
                        // column's value is kept.
                        row[reader.GetName(i)] = value;
                    }
                    result.Add(row);
                }
                // Assigned only after every row is read, so a query that throws midway leaves the
                // previous rows in place. getAllRows returns this list itself, not a copy.
                rows = result;
            }
        }

        public List<Hashtable> getAllRows()
        {
            return rows;
        }

        public void commitTransaction()
        {
            transaction.Commit();
        }

        public void Dispose()
        {
            transaction.Dispose();
            connection.Dispose();
        }

        internal void executeSql(string sql, ArrayList parameterValues)
        {
            using (SqliteCommand command = createCommand(sql, parameterValues))
            {
                command.ExecuteNonQuery();
            }
        }

        // Microsoft.Data.Sqlite binds by name, so each '?' outside a quoted literal becomes ?1, ?2, ...
        private SqliteCommand createCommand(string sql, ArrayList parameterValues)
        {
            // For example, "SELECT * FROM t WHERE a = ? AND b = 'x?'" becomes "... a = ?1 AND b =
            // 'x?'", because the '?' inside the literal is copied without a number. A doubled
            // quote, as in 'it''s', closes and reopens the literal, so the tracking stays in step.
            StringBuilder numbered = new StringBuilder();
            int count = 0;
            char quote = '\0';
            foreach (char c in sql)
            {
                numbered.Append(c);
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?')
                {
                    numbered.Append(++count);
                }
            }

            SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = numbered.ToString();
            if (parameterValues != null)
            {
                for (int i = 0; i < parameterValues.Count; i++)
                {
                    object value = parameterValues[i];
                    // Null becomes DBNull.Value and an enum becomes its underlying number, so a
                    // StatusTypes value is stored as an integer. The i-th value binds to ?(i+1).
                    if (value == null)
                        value = DBNull.Value;
                    else if (value is Enum)
                        value = Convert.ToInt64(value);
                    command.Parameters.AddWithValue("?" + (i + 1), value);
                }
            }
            return command;
        }
    }
}
