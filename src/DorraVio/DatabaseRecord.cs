/*
 * Keeps a fixed number of FieldInfo slots for one record, filled in order by add and searched by
 * exact field name.
 */
using System;

namespace DorraVio
{
    public class DatabaseRecord
    {
        FieldInfo[] fieldInfo;

        public DatabaseRecord(int fieldCount)
        {
            this.fieldInfo = new FieldInfo[fieldCount];
        }

        /// <summary>
        /// Puts the entry into the first empty slot and stops; once all slots are filled, further
        /// calls have no effect, so a record made with 3 slots keeps only the first 3 adds.
        /// </summary>
        public void add(FieldInfo fieldInfo)
        {
            for (int i = 0; i < this.fieldInfo.Length; i++)
            {
                if (this.fieldInfo[i] == null)
                {
                    this.fieldInfo[i] = fieldInfo;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty slot whose FieldName equals the argument with case-sensitive
        /// ordinal comparison, or null when none matches.
        /// </summary>
        public FieldInfo getFieldInfo(string fieldName)
        {
            for (int i = 0; i < this.fieldInfo.Length; i++)
            {
                if (this.fieldInfo[i] != null && this.fieldInfo[i].FieldName.Equals(fieldName))
                {
                    return this.fieldInfo[i];
                }
            }
            return null;
        }

    }
}
