using System;
using System.Data;
using System.Globalization;

namespace LANDETRO.DorneNix.Utilities.Extensions
{
    /// <summary>
    /// Reads columns of a data record by name.
    /// </summary>
    public static class DataRecordExtensions
    {
        /// <summary>
        /// Reads a column as T. DBNull, and a column the result does not hold, give default(T);
        /// a value of another type is converted (e.g. Int16, Int64 or decimal to int, any value
        /// to string), and a nullable T takes its underlying type's conversion.
        /// </summary>
        /// <typeparam name="T">The type wanted.</typeparam>
        /// <param name="record">The current row.</param>
        /// <param name="column">The column name, matched case-insensitively.</param>
        /// <returns>The value, or default(T).</returns>
        public static T GetDBValue<T>(this IDataRecord record, string column)
        {
            int ordinal = GetOrdinalOrMinusOne(record, column);
            if (ordinal < 0 || record.IsDBNull(ordinal))
            {
                return default(T);
            }

            object value = record.GetValue(ordinal);
            if (value is T)
            {
                return (T)value;
            }

            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the column is DBNull, or is not in the result.
        /// </summary>
        /// <param name="record">The current row.</param>
        /// <param name="column">The column name, matched case-insensitively.</param>
        public static bool IsDBNull(this IDataRecord record, string column)
        {
            int ordinal = GetOrdinalOrMinusOne(record, column);
            return ordinal < 0 || record.IsDBNull(ordinal);
        }

        /// <summary>
        /// The ordinal of the column, or -1 when the result has no such column.
        /// </summary>
        private static int GetOrdinalOrMinusOne(IDataRecord record, string column)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                if (string.Equals(record.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
