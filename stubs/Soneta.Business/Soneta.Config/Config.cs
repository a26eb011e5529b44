// Stand-in for the host ERP's API (Soneta.Config): the configuration tree of a database, nodes
// with typed attributes. Written from the add-on's callers; not the host's code.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;

namespace Soneta.Config
{
    /// <summary>
    /// Configuration nodes and attributes live in one in-memory tree per database and are never
    /// saved. FindAttribute with create adds a String attribute whose value is null.
    /// </summary>
    public enum CfgNodeType { Main, Sub }

    public enum AttributeType { String, Int, Bool, Decimal, Date }

    public class CfgManager
    {
        public CfgManager(Session session) { Root = session.Database.ConfigRoot; }

        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        private readonly List<CfgNode> _nodes = new List<CfgNode>();
        private readonly List<CfgAttribute> _attributes = new List<CfgAttribute>();

        internal CfgNode(string name, CfgNodeType type = CfgNodeType.Main) { Name = name; Type = type; }

        public string Name { get; }
        public CfgNodeType Type { get; }

        public CfgNode FindSubNode(string name, bool create) =>
            _nodes.FirstOrDefault(n => n.Name == name) ?? (create ? AddNode(name, CfgNodeType.Sub) : null);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(name, type);
            _nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool create) =>
            _attributes.FirstOrDefault(a => a.Name == name) ?? (create ? AddAttribute(name, AttributeType.String, null) : null);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute { Name = name, Type = type, Value = value };
            _attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        public string Name { get; set; }
        public AttributeType Type { get; set; }
        public object Value { get; set; }
    }
}
