using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition
{
    /// <summary>
    /// One schema upgrade to a target Version; instances order by Version.
    /// </summary>
    public class Upgrade : IComparable
    {
        private int _version;
        private bool _major;
        List<Step> _listSteps;

        public Upgrade()
        {
            _listSteps = new List<Step>();
        }

        public Upgrade(int Version)
        {
            _version = Version;
            _listSteps = new List<Step>();
        }

        /// <summary>
        /// Steps are re-sorted by Number on each assignment, so they run in ascending order
        /// regardless of XML order.
        /// </summary>
        [XmlArray("Steps")]
        public Step[] Steps
        {
            get { return _listSteps.ToArray(); }
            set
            {
                if (value == null)
                    return;
                _listSteps.Clear();
                _listSteps.Capacity = value.Length;
                foreach (var step in value)
                {
                    _listSteps.Add(step);
                }
                _listSteps.Sort();
            }
        }

        [XmlAttribute("version")]
        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [XmlAttribute("major")]
        public bool Major
        {
            get { return _major; }
            set { _major = value; }
        }

        #region IComparable Members

        /// <summary>
        /// A null argument sorts before any upgrade. Equal versions compare as 0, so duplicates
        /// keep no defined order after List.Sort.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            var upgrade = obj as Upgrade;
            if (upgrade != null)
                return Version.CompareTo(upgrade.Version);
            throw new ArgumentException("Object not an 'Upgrade'");
        }

        #endregion
    }
}
