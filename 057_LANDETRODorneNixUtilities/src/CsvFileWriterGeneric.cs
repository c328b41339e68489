using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// Writes objects as CSV rows, one column per entry of the column map, in the map's order.
    /// The text is UTF-8 with a byte order mark and CRLF line ends; the stream stays open after
    /// Dispose.
    /// </summary>
    /// <typeparam name="T">The type of the rows.</typeparam>
    public class CsvFileWriterGeneric<T> : IDisposable
    {
        private const char Separator = ',';

        private readonly StreamWriter writer;
        private readonly IDictionary<string, string> columns;

        /// <summary>
        /// Writes the header line at once.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="columns">Property name of T to column header.</param>
        public CsvFileWriterGeneric(Stream stream, IDictionary<string, string> columns)
        {
            this.writer = new StreamWriter(stream, new UTF8Encoding(true), 1024, true);
            this.writer.NewLine = "\r\n";
            this.columns = columns;

            WriteLine(columns.Values);
        }

        /// <summary>
        /// Writes one line per item; a null property value gives an empty field.
        /// </summary>
        /// <param name="items">The rows to write.</param>
        public void Write(IList<T> items)
        {
            foreach (T item in items)
            {
                List<string> fields = new List<string>();
                foreach (string property in columns.Keys)
                {
                    object value = typeof(T).GetProperty(property).GetValue(item, null);
                    fields.Add(value == null ? string.Empty : value.ToString());
                }
                WriteLine(fields);
            }
        }

        /// <summary>
        /// Flushes the text into the stream, leaving the stream open.
        /// </summary>
        public void Dispose()
        {
            writer.Dispose();
        }

        /// <summary>
        /// Writes the fields as one line; a field holding the separator, a quote or a line break
        /// is quoted, with its quotes doubled.
        /// </summary>
        private void WriteLine(IEnumerable<string> fields)
        {
            StringBuilder line = new StringBuilder();
            foreach (string field in fields)
            {
                if (line.Length > 0)
                {
                    line.Append(Separator);
                }
                if (field.IndexOfAny(new[] { Separator, '"', '\r', '\n' }) >= 0)
                {
                    line.Append('"').Append(field.Replace("\"", "\"\"")).Append('"');
                }
                else
                {
                    line.Append(field);
                }
            }
            writer.WriteLine(line.ToString());
        }
    }
}
