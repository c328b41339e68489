using System.Xml;
using System.Xml.Serialization;
using System;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition
{
    /// <summary>
    /// One SQL statement inside an upgrade, ordered by Number.
    /// </summary>
    public class Step : IComparable
    {
        private int _number;
        private XmlCDataSection _sql;
        private string _description;

        public Step()
        {
        }
        /// <summary>
        /// The name argument is not stored anywhere.
        /// </summary>
        public Step(int number, XmlCDataSection sql, string name, string description)
        {
            this._number = number;
            this._sql = sql;
            _description = description;
        }
        [XmlElement("Sql")]
        public XmlCDataSection SQL
        {
            get { return _sql; }
            set { _sql = value; }
        }
        [XmlAttribute("number")]
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }


        [XmlAttribute("description")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        #region IComparable Members

        /// <summary>
        /// A null argument sorts first. Steps with the same Number have no defined relative order
        /// after sorting.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            var x = obj as Step;
            if(x != null)
                return Number.CompareTo(x.Number);
            else
                throw new ArgumentException("Object not a 'step'");
        }

        #endregion
    }
}
