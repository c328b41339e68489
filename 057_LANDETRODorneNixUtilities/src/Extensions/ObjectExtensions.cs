using System.Reflection;
using System.Text;

namespace LANDETRO.DorneNix.Utilities.Extensions
{
    /// <summary>
    /// Text forms of any value, for failure files and logs.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value's text followed by the separator, so values appended one after another form
        /// a separated line; null gives just the separator.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="separator">The character written after the value; a comma by default.</param>
        public static string ExtendedToString(this object value, char separator = ',')
        {
            return (value == null ? string.Empty : value.ToString()) + separator;
        }

        /// <summary>
        /// The type name and every public property as Name=Value, for logging, e.g.
        /// "InboundFax { ID=..., Line=3, Subject=null }".
        /// </summary>
        /// <param name="value">The object to dump.</param>
        public static string Dump(this object value)
        {
            if (value == null)
            {
                return "null";
            }

            StringBuilder text = new StringBuilder(value.GetType().Name);
            text.Append(" {");
            bool first = true;
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object propertyValue = property.GetValue(value, null);
                text.Append(first ? " " : ", ");
                text.Append(property.Name).Append('=').Append(propertyValue == null ? "null" : propertyValue.ToString());
                first = false;
            }
            text.Append(" }");
            return text.ToString();
        }
    }
}
