using System;
using System.Collections.Generic;
using LANDETRO.DorneNix.Common;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using System.Reflection;
using System.Globalization;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination
{
    using OtherLogger = Other.Logger;

    /// <summary>
    /// Reads a cache file holding one or more faxes or SMS items, each as a section with
    /// attachments and per-store archive states. Only reading is supported; SaveDocument writes the
    /// loaded XML back unchanged.
    /// </summary>
    [XmlRoot("cached_data")]
    public class Envelope : IXmlSerializable
    {
        string _basepath = "";
        XDocument _document = null;
        bool _hasUnparsed = false;

        public string BasePath
        {
            get { return _basepath; }
            set
            {
                // FileName is always kept in step with the path, so set BasePath rather than
                // trying to assign FileName.
                _basepath = value;
                FileName = Path.GetFileName(_basepath);
            }
        }
        public string FileName
        {
            get;
            private set;
        }
        public List<Section> Sections { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        public void ReadXml(XmlReader reader)
        {
            // Sections starts empty before loading, so a document that fails to load leaves an
            // empty list instead of null or the previous contents.
            Sections = new List<Section>();
            _hasUnparsed = false;
            try
            {
                _document = XDocument.Load(reader);
                if (_document == null ||
                    _document.Root == null ||
                    _document.Root.Elements() == null)
                {
                    throw new Exception("Envelope has an invalid XML Schema.");
                }
            }
            catch (Exception e)
            {
                OtherLogger.Instance.Error("Envelope::Parse::Exception: failed to load XML Document:", e);
                _hasUnparsed = true;
                // A load failure is logged and swallowed, so callers get an envelope with no
                // sections and _document may be null. Calling SaveDocument then will throw.
                return;
            }
            foreach (var v in _document.Root.Elements())
            {
                if (v == null) continue;
                try
                {
                    // When the version text does not parse, version stays 0 and the element is
                    // skipped by the default case.
                    int version = 0;
                    var type = v.Attribute("type");
                    var direction = v.Attribute("direction");
                    var tversion = v.Attribute("version");
                    if (type == null || direction == null || tversion == null)
                    {
                        OtherLogger.Instance.Error("Envelope::Parse: invalid attributes, skipping element.");
                        continue;
                    }
                    int.TryParse(tversion.Value, out version);
                    Section section = null;
                    switch (version)
                    {
                        case (1):
                            {
                                section = ParseVersion1(type.Value, direction.Value, v);
                                if (section == null) throw new Exception("Failed to parse section");
                                // Archive states are read only after the section parses; a failure
                                // anywhere in here skips just this element, not the whole file.
                                ParseArchivedStates(v.Element("archive_state"), section);
                                break;
                            }
                        default:
                            {
                                OtherLogger.Instance.Error("Envelope::Parse: invalid schema version, skipping element.");
                                // This continue moves on to the next element, so an unknown
                                // version is never added.
                                continue;
                            }
                    }
                    if (section != null)
                    {
                        Sections.Add(section);
                    }
                }
                catch (Exception e)
                {
                    // Errors in one element are logged and the loop goes on, so a file can yield
                    // only some of its sections.
                    OtherLogger.Instance.ErrorFormat("Envelope::Parse::Exception: not handled while parsing element, skipping element. Exception: {0}", e.Message);
                    _hasUnparsed = true;
                }
            }
        }
        Section ParseVersion1(string type, string direction, XElement element)
        {
            if (element == null)
            {
                throw new Exception("Element tag not found.");
            }
            // The section keeps a reference to this envelope and to its own XML element.
            Section section = new Section(this, element);

            if (type.ToLowerInvariant() == "fax")
            {
                if (string.Equals(direction, "out", StringComparison.InvariantCultureIgnoreCase))
                {
                    section.Data = new OutboundFax();
                }
                else if (string.Equals(direction, "in", StringComparison.InvariantCultureIgnoreCase))
                {
                    section.Data = new InboundFax();
                }
                else
                {
                    OtherLogger.Instance.Error("Invalid Direction attribute <{0}>", direction);
                    throw new Exception("Invalid fax element attribute: <direction>.");
                }
                try
                {
                    OtherLogger.Instance.Info("ParseVersion1::Parsing element(s)...");
                    // The double cast through object lets Data's declared type differ from
                    // BaseFax; a wrong runtime type throws InvalidCastException here.
                    Parse(element, (BaseFax)(object)section.Data);
                }
                catch (Exception)
                {
                    OtherLogger.Instance.Error("Failed to parse elements. ");
                    throw;
                }
                try
                {
                    OtherLogger.Instance.Info("ParseVersion1::Parsing attachment(s)...");
                    // Only faxes have attachments. An SMS section keeps whatever ReferencedItems
                    // it started with.
                    ParseFaxAttachments(element.Element("attachments"), section);
                }
                catch (Exception)
                {
                    OtherLogger.Instance.Error("Failed to parse attachments.");
                    throw;
                }
            }
            else if (type.ToLowerInvariant() == "sms")
            {
                OtherLogger.Instance.Info("{0}", direction);
                if (string.Equals(direction, "out", StringComparison.InvariantCultureIgnoreCase))
                {
                    section.Data = new OutboundSMS();
                }
                else if (string.Equals(direction, "in", StringComparison.InvariantCultureIgnoreCase))
                {
                    section.Data = new InboundSMS();
                }
                else
                {
                    OtherLogger.Instance.Error("Invalid Direction attribute <{0}>", direction);
                    throw new Exception("Invalid sms element attribute: <direction>.");
                }
                try
                {
                    OtherLogger.Instance.Info("ParseVersion1::Parsing element(s)....");
                    Parse(element, (BaseSMS)(object)section.Data);
                }
                catch (Exception)
                {
                    OtherLogger.Instance.Error("Failed to parse elements.");
                    throw;
                }
            }
            else
            {
                throw new Exception("Invalid element attribute: <element_type>.");
            }

            return section;
        }
        void Parse(XElement tag, DataItem fax)
        {
            if (tag == null)
            {
                OtherLogger.Instance.Error("Tag not found.");
                throw new Exception("Element tag not found.");
            }
            // Only properties carrying DataStoreMap are filled. The mapped name is lowercased to
            // find the child element, e.g. "ProcessDate" looks up <processdate>.
            var properties = fax.GetType().GetProperties();
            OtherLogger.Instance.Info("Parsing Item --- >");
            foreach (var property in properties)
            {
                foreach (var attribute in property.GetCustomAttributes(true))
                {
                    if (attribute is DataStoreMap)
                    {
                        var dat = attribute as DataStoreMap;
                        string element = dat.Name;
                        if (null != property && property.CanWrite)
                        {
                            string value = "";
                            try
                            {
                                if (typeof(int).IsAssignableFrom(property.PropertyType))
                                {
                                    // A missing or non-numeric element gives 0, not an error.
                                    int ival = GetIntegerValue(tag.Element(element.ToLower(CultureInfo.InvariantCulture)));
                                    property.SetValue(fax, ival, null);
                                    value = ival.ToString();
                                }
                                else if (typeof(string).IsAssignableFrom(property.PropertyType))
                                {
                                    string sval = GetValue(tag.Element(element.ToLower(CultureInfo.InvariantCulture)));
                                    property.SetValue(fax, sval, null);
                                    value = sval;
                                }
                                else if (property.PropertyType == typeof(Guid))
                                {
                                    // A Guid property is required: a missing element or bad text
                                    // throws and the whole section is dropped.
                                    Guid gval = Guid.Parse(GetValue(tag.Element(element.ToLower(CultureInfo.InvariantCulture)), true));
                                    property.SetValue(fax, gval, null);
                                    value = gval.ToString();
                                }
                                else if (property.PropertyType == typeof(DateTime))
                                {
                                    DateTime dval = ParseProcessedDate(GetValue(tag.Element(element.ToLower(CultureInfo.InvariantCulture))));
                                    property.SetValue(fax, dval, null);
                                    value = dval.ToString();
                                }
                                else
                                {
                                    // Any other property type is filled from an integer, so
                                    // SetValue succeeds only if the property can take a boxed int
                                    // (e.g. an int-backed enum).
                                    object oval = GetIntegerValue(tag.Element(element.ToLower(CultureInfo.InvariantCulture)));
                                    property.SetValue(fax, oval, null);
                                    value = oval.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                OtherLogger.Instance.Error(" ------------> Failed to get element <{0}>", element.ToLower(CultureInfo.InvariantCulture));
                                throw;
                            }
                            OtherLogger.Instance.Info("Name Key: {0}, Mapped Key: {1}, Value: {2}", property.Name, element, value);
                        }
                    }
                }
            }
            OtherLogger.Instance.Info("Parsing Item <---------");
        }
        void ParseFaxAttachments(XElement tag, Section parent)
        {
            if (tag == null)
            {
                return;
            }
            // Cleared first so attachments are never listed twice if this runs again on the same
            // section.
            parent.ReferencedItems.Clear();
            foreach (var node in tag.Elements())
            {
                string name = GetValue(node.Element("name"));
                string path = GetValue(node.Element("path"));
                BaseFaxAttachment attachment;
                if (parent.Data is OutboundFax)
                {
                    attachment = new OutboundFaxAttachment();
                }
                else if (parent.Data is InboundFax)
                {
                    attachment = new InboundFaxAttachment();
                }
                else
                {
                    throw new Exception("Invalid fax type");
                }
                attachment.FullPath = path;
                attachment.Filename = name;
                parent.ReferencedItems.Add(attachment);
            }
        }
        void ParseArchivedStates(XElement tag, Section parent)
        {
            if (tag == null)
            {
                return;
            }
            foreach (var v in tag.Elements())
            {
                ArchiveState state = new ArchiveState();
                // Each child's tag name must match an EnumDataStoreType member exactly, and each
                // needs both attributes. A bad name, a missing attribute or a repeated store
                // throws, which drops the whole section.
                var key = (EnumDataStoreType)Enum.Parse(typeof(EnumDataStoreType), v.Name.ToString());
                var meta = v.Attribute("metadata").Value;
                var data = v.Attribute("data").Value;
                // Only the exact lowercase text "true" counts as archived; "True" or "1" read as
                // false.
                state.MetaData = meta == "true";
                state.Data = data == "true";
                parent.ArchivedList.Add(key, state);
            }
        }
        DateTime ParseProcessedDate(string date)
        {
            DateTime date_time;
            try
            {
                if (string.IsNullOrEmpty(date))
                {
                    throw new Exception();
                }
                // The format is day first with a 24-hour clock, e.g. "05/03/2012 14:07:09" is 5
                // March.
                string format = "dd/MM/yyyy HH:mm:ss";
                date_time = DateTime.ParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (FormatException)
            {
                // A missing or malformed date falls back to the current local time rather than
                // failing the section.
                date_time = DateTime.Now;
                OtherLogger.Instance.WarnFormat("Envelope::ParseProcessedDate::Exception: element <process_date> [{0}] format exception.", date);
            }
            catch (Exception)
            {
                date_time = DateTime.Now;
                OtherLogger.Instance.Warn("Envelope::ParseProcessedDate::Exception: element <process_date>  null or empty value.");
            }
            return date_time;
        }

        void CleanFilesAndReferences()
        {
            OtherLogger.Instance.Info("Envelope::CleanFilesAndReferences: cleaning up XML file and attachments.");
            try
            {
                foreach (var v in Sections)
                {
                    foreach (var t in v.ReferencedItems)
                    {
                        // Attachments are deleted before the envelope file. If any delete throws,
                        // the rest are skipped and the XML stays, so the file still points at what
                        // is left.
                        File.Delete(t.FullPath);
                    }
                }
                File.Delete(BasePath);
            }
            catch (Exception e)
            {
                OtherLogger.Instance.Error("Envelope::CleanFilesAndReferences::Exception: ", e);
            }
        }
        string GetValue(XElement element, bool exceptionOnInvalid = false)
        {
            if (element == null)
            {
                if (exceptionOnInvalid) throw new Exception("Invalid element Exception");
                return "";
            }
            return element.Value;
        }
        int GetIntegerValue(XElement element)
        {
            if (element == null) return 0;
            if (element.Value == null) return 0;
            int val;
            if (int.TryParse(element.Value,out val))
            {
                return val;
            }
            return 0;
        }
        public bool TryClose(IList<IConnection> connections, bool force = false)
        {
            // Without force, close is true only when every section reports CanDelete. With no
            // sections the envelope is deleted at once, unless some of its content failed to load.
            bool close = force || !_hasUnparsed;
            if (!force)
            {
                foreach (var section in Sections)
                {
                    foreach (KeyValuePair<EnumDataStoreType, ArchiveState> state in section.ArchivedList)
                    {
                        bool ignore = true;
                        foreach (IConnection connection in connections)
                        {
                            if (state.Key == connection.ConnectionString.DataStoreType)
                            {
                                ignore = false;
                                break;
                            }
                        }
                        if (ignore)
                        {
                            OtherLogger.Instance.WarnFormat("Envelope::TryClose: ignoring datastore [{0}] reference from element, since datastore is not configured.", state.Key);
                            // Stores that are not configured are marked done in memory so they do
                            // not stop deletion. This changes ArchivedList for later checks too.
                            state.Value.MetaData = true;
                            state.Value.Data = true;
                        }
                    }
                    close = close && section.CanDelete();
                    if (!close)
                    {
                        // Checking stops at the first section that is not ready; later sections
                        // are not marked.
                        break;
                    }
                }
            }
            else
            {
                OtherLogger.Instance.Warn("Envelope::TryClose: forcing envelope deletion (Ignoring referenced data-stores).");
            }
            if (close)
            {
                CleanFilesAndReferences();
            }
            return close;
        }
        public void SaveDocument()
        {
            _document.Save(BasePath);
        }
    }
}
