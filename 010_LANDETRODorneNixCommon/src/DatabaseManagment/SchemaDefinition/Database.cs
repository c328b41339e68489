using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition
{
    /// <summary>
    /// A named stored procedure whose body is kept as CDATA, so the SQL survives XML round-trips
    /// without escaping.
    /// </summary>
    public class StoredProcedure
    {
        private string _name;
        private XmlCDataSection _sql;
        public StoredProcedure()
        {

        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlElement("Sql")]
        public XmlCDataSection SQL
        {
            get { return _sql; }
            set { _sql = value; }
        }

        /// <summary>
        /// Name and SQL text are compared ignoring case. If either side has no SQL, the two are
        /// never equal, even to an identical object.
        /// </summary>
        public override bool Equals(object obj)
        {
            var sp = obj as StoredProcedure;
            if (sp == null)
                return false;

            return (
                    string.Equals(sp.Name, Name, StringComparison.OrdinalIgnoreCase)
                    && sp.SQL != null
                    && SQL != null
                    && string.Equals(sp.SQL.Value, SQL.Value, StringComparison.OrdinalIgnoreCase)
                );
        }

        public override int GetHashCode()
        {
            return new
            {
                Name = Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name),
                Sql = SQL == null || SQL.Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(SQL.Value)
            }.GetHashCode();
        }
    }

    /// <summary>
    /// A column definition. Equality covers name and type, both ignoring case, plus nullability.
    /// </summary>
    public class Field
    {
        private string _name;
        private string _type;
        private bool _allowNulls;
        public Field()
        {
                 
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute("type")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlAttribute("allow_nulls")]
        public bool AllowNulls
        {
            get { return _allowNulls; }
            set { _allowNulls = value; }
        }

        public override bool Equals(object obj)
        {
            var field = obj as Field;
            if (field == null)
                return false;

            return (
                string.Equals(field.Name, Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(field.Type, Type, StringComparison.OrdinalIgnoreCase)
                && field.AllowNulls == AllowNulls
            );
        }

        public override int GetHashCode()
        {
            return new { Name, Type, AllowNulls }.GetHashCode();
        }
        
    }
    
    /// <summary>
    /// Root of the schema XML document.
    /// </summary>
    [XmlRoot("Schema")]
    public class Schema
    {
         private List<Database> _listDatabases;
         public Schema()
         {
             _listDatabases = new List<Database>();
         }

        /// <summary>
        /// The getter returns a copy, so changing the returned array does not change the schema. A
        /// null assignment is ignored, keeping the existing list intact when the XML has no
        /// element.
        /// </summary>
        [XmlArray("Databases")]
         public Database[] Databases
         {
             get 
             {
                 return _listDatabases.ToArray();
             }
             set
             {
                if (value == null)
                    return;
                 _listDatabases.Clear();
                 _listDatabases.Capacity = value.Length;
                 foreach (var database in value)
                 {
                     _listDatabases.Add(database);
                 }
             }
         }
    }

    /// <summary>
    /// Describes one data store's schema: its version, store type, upgrade steps, tables and
    /// procedures.
    /// </summary>
    public class Database
    {
        private List<Upgrade> _listUpgrades;
        private List<Table> _listTables;
        private List<StoredProcedure> _listStoredProcedures;

        public Database()
        {
            _listUpgrades = new List<Upgrade>();
            _listTables = new List<Table>();
            _listStoredProcedures = new List<StoredProcedure>();
        }

        [XmlAttribute("version")]
        public int Version { get; set; }

        [XmlAttribute("type")]
        public EnumDataStoreType Type { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Upgrades are kept sorted by Version on every assignment, so readers can apply them in
        /// ascending order however the XML lists them. Sorting throws if an entry is not an
        /// Upgrade.
        /// </summary>
        [XmlArray("Upgrades")]
        public Upgrade[] Upgrades
        {
            get { return _listUpgrades.ToArray(); }
            set
            {
                if(value == null)
                    return;
                _listUpgrades.Clear();
                _listUpgrades.Capacity = value.Length;
                foreach (var upgrade in value)
                {
                    _listUpgrades.Add(upgrade);
                }
                _listUpgrades.Sort();
            }
        }

        /// <summary>
        /// Unlike upgrades, tables and procedures keep their XML order. A null assignment is
        /// ignored.
        /// </summary>
        [XmlArray("Tables")]
        public Table[] Tables
        {
            get { return _listTables.ToArray(); }
            set
            {
                if (value == null)
                    return;
                _listTables.Clear();
                _listTables.Capacity = value.Length;
                foreach (var table in value)
                {
                    _listTables.Add(table);
                }
            }
        }

        [XmlArray("StoredProcedures")]
        public StoredProcedure[] StoredProcedures
        {
            get { return _listStoredProcedures.ToArray(); }
            set
            {
                if (value == null)
                    return;
                _listStoredProcedures.Clear();
                _listStoredProcedures.Capacity = value.Length;
                foreach (var storedProcedure in value)
                {
                    _listStoredProcedures.Add(storedProcedure);
                }
            }
        }
    }
}
