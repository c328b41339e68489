using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections.DataStores
{
    /// <summary>
    /// A destination that writes each record as a cache envelope (&lt;cached_data&gt;) into the
    /// folder of its connection string, in the form the archiver reads from its cache folder: one
    /// element per record with the attributes type (fax, sms), direction (in, out) and version 1,
    /// one child per DataStoreMap property (lower-cased name), the attachments copied beside the
    /// envelope (named by their type) and listed under &lt;attachments&gt;, and an empty
    /// &lt;archive_state&gt;.
    /// </summary>
    internal sealed class XMLStoreConnection : IDataDestination
    {
        private const string DateFormat = "dd/MM/yyyy HH:mm:ss";

        private readonly XMLConnectionString _connection;

        public XMLStoreConnection(XMLConnectionString connection)
        {
            _connection = connection;
        }

        public EnumDataStoreType GetUnderlyingStorageType
        {
            get { return EnumDataStoreType.XML; }
        }

        /// <summary>
        /// False: a fax is written together with its attachments, one envelope per record.
        /// </summary>
        public bool SupportBulkInserts
        {
            get { return false; }
        }

        public bool InsertSMS(BaseSMS sms)
        {
            Write("sms", sms is OutboundSMS ? "out" : "in", sms, null);
            return true;
        }

        public bool InsertSMS(IList<BaseSMS> smsList)
        {
            foreach (BaseSMS sms in smsList)
            {
                InsertSMS(sms);
            }
            return true;
        }

        public bool InsertFax(IList<BaseFax> faxList)
        {
            foreach (BaseFax fax in faxList)
            {
                InsertFax(fax);
            }
            return true;
        }

        public bool InsertFax(BaseFax fax)
        {
            Write("fax", fax is OutboundFax ? "out" : "in", fax, null);
            return true;
        }

        public bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentError)
        {
            attachmentError = null;
            Write("fax", fax is OutboundFax ? "out" : "in", fax, attachments);
            return true;
        }

        /// <summary>
        /// An attachment is written with its fax only; on its own it has no place in an envelope.
        /// </summary>
        public bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            throw new NotSupportedException();
        }

        public bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes one envelope under a temporary name and then renames it to .xml, so that the
        /// archiver never picks up a half written file.
        /// </summary>
        private void Write(string type, string direction, DataItem item, IList<BaseFaxAttachment> attachments)
        {
            string name = Guid.NewGuid().ToString();
            XElement element = new XElement(type,
                new XAttribute("type", type),
                new XAttribute("direction", direction),
                new XAttribute("version", 1));

            foreach (PropertyInfo property in item.GetType().GetProperties())
            {
                DataStoreMap map = (DataStoreMap)Attribute.GetCustomAttribute(property, typeof(DataStoreMap));
                if (map != null && property.CanRead && property.CanWrite)
                {
                    element.Add(new XElement(map.Name.ToLower(CultureInfo.InvariantCulture), Format(property.GetValue(item, null))));
                }
            }

            if (attachments != null)
            {
                XElement list = new XElement("attachments");
                int index = 0;
                foreach (BaseFaxAttachment attachment in attachments)
                {
                    // The reader takes the path relative to the envelope and the type from the
                    // extension (.tif3, .tif4, .pdf, .txt).
                    string attachmentFile = name + "_" + (index++) + "." + attachment.AttachmentType.ToString().ToLowerInvariant();
                    File.WriteAllBytes(Path.Combine(_connection.URI, attachmentFile), attachment.Data ?? File.ReadAllBytes(attachment.FullPath));
                    list.Add(new XElement("x", new XElement("name", attachment.Filename), new XElement("path", attachmentFile)));
                }
                element.Add(list);
            }
            element.Add(new XElement("archive_state"));

            string file = Path.Combine(_connection.URI, name);
            new XDocument(new XElement("cached_data", element)).Save(file + ".tmp");
            File.Move(file + ".tmp", file + ".xml");
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
