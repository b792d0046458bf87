using System;
using System.Collections.Generic;
using System.IO;

namespace SQLiteXM
{
    /// <summary>
    /// Reads the named statements. A line "[name]" starts a statement, the lines after it up to the
    /// next "[name]" are its SQL, and lines starting with '#' are comments. Values are bound to the
    /// '?' placeholders by position. Statements whose SQL starts with CREATE make up the schema.
    /// Parsing again replaces what was read before.
    /// </summary>
    public static class ProcessSQLStatements
    {
        private static Dictionary<string, string> statements = new Dictionary<string, string>();
        private static List<string> schema = new List<string>();

        public static void Parse(StreamReader statementStream)
        {
            Dictionary<string, string> parsed = new Dictionary<string, string>();
            List<string> parsedSchema = new List<string>();
            List<string> names = new List<string>();
            string name = null;
            string line;
            while ((line = statementStream.ReadLine()) != null)
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("#"))
                    continue;
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    name = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    parsed[name] = string.Empty;
                    names.Add(name);
                }
                else if (name != null && trimmed.Length > 0)
                {
                    parsed[name] = (parsed[name] + "\n" + trimmed).Trim();
                }
            }
            foreach (string statementName in names)
            {
                if (parsed[statementName].StartsWith("CREATE", StringComparison.OrdinalIgnoreCase) && !parsedSchema.Contains(parsed[statementName]))
                    parsedSchema.Add(parsed[statementName]);
            }
            statements = parsed;
            schema = parsedSchema;
        }

        internal static string find(string statementName)
        {
            return statements[statementName];
        }

        internal static List<string> schemaStatements()
        {
            return schema;
        }
    }
}
