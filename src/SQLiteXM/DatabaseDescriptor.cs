using System;
using System.Collections.Generic;
using System.IO;

namespace SQLiteXM
{
    /// <summary>
    /// Names a database file in a special folder and registers it under its name. The descriptor
    /// made last is the default database, which SxmTransaction uses when given no name. The folder
    /// is created when missing, as it always exists on the phone.
    /// </summary>
    public class DatabaseDescriptor
    {
        private static Dictionary<string, DatabaseDescriptor> descriptors = new Dictionary<string, DatabaseDescriptor>();
        private static DatabaseDescriptor defaultDescriptor;

        internal string filePath;

        public DatabaseDescriptor(string dbName, Environment.SpecialFolder folder)
        {
            filePath = Path.Combine(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create), dbName);
            lock (descriptors)
            {
                descriptors[dbName] = this;
                defaultDescriptor = this;
            }
        }

        internal static DatabaseDescriptor find(string dbName)
        {
            lock (descriptors)
            {
                return dbName == null ? defaultDescriptor : descriptors[dbName];
            }
        }
    }
}
