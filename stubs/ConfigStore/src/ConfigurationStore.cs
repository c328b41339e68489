// Stand-in for the fax server's configuration store, a native COM server that cannot run here.
// It keeps the rules (archive connections, lines, general flags and values) in the XML file
// <root>configdb.xml, and 010 creates it by type name instead of through COM activation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using interop.fmcfgdb;
using LANDETRO.DorneNix.Common;

namespace ConfigStore.StandIn
{
    /// <summary>
    /// The configuration store: rules grouped by type, each a set of named values, in one XML file.
    /// Every enumeration reads the file again, and every write stores it, so other processes see
    /// the changes.
    /// </summary>
    public class ConfigurationStore : IGFIDB, IGFIRULEDB, IDorneNix
    {
        private const string GeneralType = "general";

        /// <summary>
        /// The store file in the product root.
        /// </summary>
        public static string StoreFile
        {
            get { return FMDirectory.GetRootDirectory() + "configdb.xml"; }
        }

        public void Open(int lAccess, string bstrParams)
        {
        }

        public void Close()
        {
        }

        public EnumLANDETRORules EnumRules(string bstrParent, string bstrType)
        {
            return new RuleEnumerator(Load().Where(r => r.Type == bstrType).ToList());
        }

        public GFIRULE GetNewRule(string bstrType)
        {
            return new Rule(bstrType, Guid.NewGuid().ToString());
        }

        public void Write(GFIRULE pRule, bool bNotify)
        {
            Rule rule = (Rule)pRule;
            List<Rule> rules = Load();
            int index = rules.FindIndex(r => r.Key == rule.Key);
            if (index < 0)
                rules.Add(rule);
            else
                rules[index] = rule;
            Save(rules);
        }

        public GFIRULE Read(string bstrId)
        {
            return Load().FirstOrDefault(r => r.Key == bstrId);
        }

        /// <summary>
        /// A general value, or null when the store has none of that name.
        /// </summary>
        public string GetValue(string bstrName)
        {
            Rule general = Load().FirstOrDefault(r => r.Type == GeneralType && r.Key == bstrName);
            return general == null ? null : (string)general.GetValue("value");
        }

        private static List<Rule> Load()
        {
            if (!File.Exists(StoreFile))
                return new List<Rule>();

            return XDocument.Load(StoreFile).Root.Elements("rule").Select(Rule.FromXml).ToList();
        }

        private static void Save(IEnumerable<Rule> rules)
        {
            new XDocument(new XElement("rules", rules.Select(r => r.ToXml()))).Save(StoreFile);
        }

        /// <summary>
        /// One rule; numbers (enums included) are kept as int, everything else as string.
        /// </summary>
        private class Rule : GFIRULE
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public Rule(string type, string key)
            {
                Type = type;
                Key = key;
            }

            public string Type { get; private set; }

            public string Key { get; private set; }

            public object GetValue(string bstrName)
            {
                object value;
                return _values.TryGetValue(bstrName, out value) ? value : null;
            }

            public void SetValue(string bstrName, object vValue)
            {
                _values[bstrName] = vValue is Enum ? Convert.ToInt32(vValue) : vValue;
            }

            public XElement ToXml()
            {
                return new XElement("rule", new XAttribute("type", Type), new XAttribute("key", Key),
                    _values.Select(v => new XElement("value", new XAttribute("name", v.Key),
                        new XAttribute("int", v.Value is int), Convert.ToString(v.Value))));
            }

            public static Rule FromXml(XElement element)
            {
                Rule rule = new Rule((string)element.Attribute("type"), (string)element.Attribute("key"));
                foreach (XElement value in element.Elements("value"))
                {
                    rule._values[(string)value.Attribute("name")] =
                        (bool)value.Attribute("int") ? (object)int.Parse(value.Value) : value.Value;
                }
                return rule;
            }
        }

        /// <summary>
        /// Hands out the rules one at a time, then null.
        /// </summary>
        private class RuleEnumerator : EnumLANDETRORules
        {
            private readonly Queue<Rule> _rules;

            public RuleEnumerator(IEnumerable<Rule> rules)
            {
                _rules = new Queue<Rule>(rules);
            }

            public void Next(uint celt, out GFIRULE rgelt, ref uint pceltFetched)
            {
                rgelt = _rules.Count > 0 ? _rules.Dequeue() : null;
                pceltFetched = rgelt == null ? 0u : 1u;
            }
        }
    }
}
