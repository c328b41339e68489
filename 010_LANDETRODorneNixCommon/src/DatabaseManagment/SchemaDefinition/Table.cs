using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition
{
    /// <summary>
    /// A table definition: a name and its fields.
    /// </summary>
    public class Table
    {
        List<Field> _listFields;
        private string _name;

        /// <summary>
        /// The parameterless constructor is needed by XmlSerializer; it leaves Name null.
        /// </summary>
        public Table() : this (null)
        {
            
        }
        public Table(string name)
        {
            _name = name;
            _listFields = new List<Field>();
        }

        /// <summary>
        /// The getter returns a copy of the field list. A null assignment is ignored, and otherwise
        /// the list is replaced in its given order.
        /// </summary>
        [XmlArray("Fields")]
        public Field[] Fields
        {
            get
            {
                return _listFields.ToArray();
            }
            set
            {
                if (value == null)
                    return;
                _listFields.Clear();
                _listFields.Capacity = value.Length;
                foreach (var field in value)
                {
                    _listFields.Add(field);
                }
            }
        }
        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
