// Stand-in for DevExpress.XtraReports.UI.XtraReport (DevExpress XtraReports, a commercial report designer and
// renderer, not served). It has no layout: a report is its title and its data source, and the exports write that
// data as it is - the data source's values, its nested objects, and each of its lists as a table (one row per item,
// one column per value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// A report: a title and the object whose data it shows.
    /// </summary>
    public class XtraReport
    {
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        private const int LinesPerPage = 66;

        /// <summary>
        /// The report's title, the first line of every export.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The object whose data the report shows.
        /// </summary>
        public object DataSource { get; set; }

        /// <summary>
        /// Writes the report as a PDF document (A4, Courier, the data as text lines) into the stream,
        /// leaving the stream open.
        /// </summary>
        public void ExportToPdf(Stream stream)
        {
            List<string> lines = GetLines();
            List<string> objects = new List<string>();
            List<string> pages = new List<string>();

            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(string.Empty);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");

            for (int first = 0; first == 0 || first < lines.Count; first += LinesPerPage)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td\n");
                foreach (string line in lines.Skip(first).Take(LinesPerPage))
                {
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                }
                content.Append("ET");

                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", objects.Count));
                pages.Add(objects.Count + " 0 R");
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", pages), pages.Count);

            // Every character is one byte (Latin-1), so string lengths are byte offsets.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            foreach (int offset in offsets)
            {
                pdf.AppendFormat("{0:D10} 00000 n \n", offset);
            }
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);

            byte[] bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the report as an Excel 2003 XML spreadsheet (SpreadsheetML, one worksheet, one
        /// cell per value) into the stream, leaving the stream open.
        /// </summary>
        public void ExportToXls(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };

            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", SpreadsheetNamespace);
                writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);
                writer.WriteStartElement(string.Empty, "Worksheet", SpreadsheetNamespace);
                writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, "Report");
                writer.WriteStartElement(string.Empty, "Table", SpreadsheetNamespace);

                foreach (string[] row in GetRows())
                {
                    writer.WriteStartElement(string.Empty, "Row", SpreadsheetNamespace);
                    foreach (string cell in row)
                    {
                        long number;
                        writer.WriteStartElement(string.Empty, "Cell", SpreadsheetNamespace);
                        writer.WriteStartElement(string.Empty, "Data", SpreadsheetNamespace);
                        writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, long.TryParse(cell, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number) ? "Number" : "String");
                        writer.WriteString(cell);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The rows as text lines; within each block of rows (blocks end at an empty row) the
        /// columns are padded to their widest cell.
        /// </summary>
        private List<string> GetLines()
        {
            List<string[]> rows = GetRows();
            List<string> lines = new List<string>();

            for (int first = 0; first < rows.Count; )
            {
                int end = first;
                while (end < rows.Count && rows[end].Length > 0)
                {
                    end++;
                }

                List<string[]> block = rows.GetRange(first, end - first);
                int columns = block.Count == 0 ? 0 : block.Max(x => x.Length);
                int[] widths = Enumerable.Range(0, columns).Select(c => block.Max(x => c < x.Length ? x[c].Length : 0)).ToArray();
                foreach (string[] row in block)
                {
                    lines.Add(string.Join("  ", row.Select((cell, c) => cell.PadRight(widths[c]))).TrimEnd());
                }

                if (end < rows.Count)
                {
                    lines.Add(string.Empty);
                }
                first = end + 1;
            }

            return lines;
        }

        /// <summary>
        /// The title, then the data source's rows. An empty row separates the blocks.
        /// </summary>
        private List<string[]> GetRows()
        {
            List<string[]> rows = new List<string[]>();
            rows.Add(new[] { DisplayName ?? GetType().Name });
            rows.Add(new string[0]);

            if (DataSource != null)
            {
                AddObject(rows, DataSource);
            }

            return rows;
        }

        /// <summary>
        /// Adds an object's values (name, value), then each nested object under its name, then each
        /// list under its name: a table when its items hold only values, else each item in turn.
        /// </summary>
        private static void AddObject(List<string[]> rows, object item)
        {
            List<KeyValuePair<string, object>> objects = new List<KeyValuePair<string, object>>();
            List<KeyValuePair<PropertyInfo, IEnumerable>> lists = new List<KeyValuePair<PropertyInfo, IEnumerable>>();

            foreach (PropertyInfo property in GetProperties(item.GetType()))
            {
                object value = property.GetValue(item, null);

                if (value == null)
                {
                    continue;
                }
                if (IsValue(property.PropertyType))
                {
                    rows.Add(new[] { property.Name, Format(value) });
                }
                else if (value is IEnumerable)
                {
                    lists.Add(new KeyValuePair<PropertyInfo, IEnumerable>(property, (IEnumerable)value));
                }
                else
                {
                    objects.Add(new KeyValuePair<string, object>(property.Name, value));
                }
            }

            foreach (KeyValuePair<string, object> nested in objects)
            {
                rows.Add(new string[0]);
                rows.Add(new[] { nested.Key });
                AddObject(rows, nested.Value);
            }

            foreach (KeyValuePair<PropertyInfo, IEnumerable> list in lists)
            {
                List<object> items = list.Value.Cast<object>().Where(x => x != null).ToList();
                Type itemType = list.Key.PropertyType.IsGenericType ? list.Key.PropertyType.GetGenericArguments()[0] : (items.Count > 0 ? items[0].GetType() : typeof(object));
                List<PropertyInfo> columns = GetProperties(itemType);

                rows.Add(new string[0]);
                rows.Add(new[] { list.Key.Name });

                if (columns.All(x => IsValue(x.PropertyType)))
                {
                    rows.Add(columns.Select(x => x.Name).ToArray());
                    foreach (object listItem in items)
                    {
                        rows.Add(columns.Select(x => Format(x.GetValue(listItem, null))).ToArray());
                    }
                }
                else
                {
                    foreach (object listItem in items)
                    {
                        rows.Add(new string[0]);
                        AddObject(rows, listItem);
                    }
                }
            }
        }

        private static List<PropertyInfo> GetProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanRead && x.GetIndexParameters().Length == 0).ToList();
        }

        /// <summary>
        /// True for what is shown as one value: numbers, text, dates, enums, ids.
        /// </summary>
        private static bool IsValue(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static string Format(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
