// Stand-in for the OpenStreetMap API's database: the hand-made map file, and what the API's map call returns for a bounding box.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MapServices
{
    /// <summary>The nodes, ways and relations of an OSM XML file.</summary>
    public partial class OsmData
    {
        private readonly List<XmlElement> _nodes;
        private readonly List<XmlElement> _ways;
        private readonly List<XmlElement> _relations;

        public OsmData(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            _nodes = document.DocumentElement.SelectNodes("node").Cast<XmlElement>().ToList();
            _ways = document.DocumentElement.SelectNodes("way").Cast<XmlElement>().ToList();
            _relations = document.DocumentElement.SelectNodes("relation").Cast<XmlElement>().ToList();
        }

        /// <summary>As the API's map call: the nodes inside the box, the ways using them and the relations using those
        /// nodes or ways, with the relations' member ways and every node of the ways; an OSM XML document (UTF-8).</summary>
        public byte[] Map(double left, double bottom, double right, double top)
        {
            var nodeIds = _nodes.Where(n => Between(n, "lon", left, right) && Between(n, "lat", bottom, top)).Select(Id).ToHashSet();
            var wayIds = _ways.Where(w => Refs(w, "nd").Any(nodeIds.Contains)).Select(Id).ToHashSet();
            // Only node and way members are matched, while the API's map call also returns
            // relations that have one of these relations as a member.
            var relations = _relations.Where(r => r.SelectNodes("member").Cast<XmlElement>().Any(m =>
                (m.GetAttribute("type") == "node" && nodeIds.Contains(m.GetAttribute("ref"))) ||
                (m.GetAttribute("type") == "way" && wayIds.Contains(m.GetAttribute("ref"))))).ToList();
            // Unlike the API's map call, which returns a matching relation but not its other
            // members, this adds every member way of the chosen relations, and with them all their
            // nodes.
            wayIds.UnionWith(relations.SelectMany(r => r.SelectNodes("member[@type='way']").Cast<XmlElement>().Select(m => m.GetAttribute("ref"))));
            var ways = _ways.Where(w => wayIds.Contains(Id(w))).ToList();
            nodeIds.UnionWith(ways.SelectMany(w => Refs(w, "nd")));

            var stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("osm");
                writer.WriteAttributeString("version", "0.6");
                writer.WriteAttributeString("generator", "CoAdapt MapServices");
                writer.WriteStartElement("bounds");
                writer.WriteAttributeString("minlat", Number(bottom));
                writer.WriteAttributeString("minlon", Number(left));
                writer.WriteAttributeString("maxlat", Number(top));
                writer.WriteAttributeString("maxlon", Number(right));
                writer.WriteEndElement();
                foreach (XmlElement element in _nodes.Where(n => nodeIds.Contains(Id(n))).Concat(ways).Concat(relations))
                {
                    element.WriteTo(writer);
                }
                writer.WriteEndElement();
            }
            return stream.ToArray();
        }

        private static string Id(XmlElement element) => element.GetAttribute("id");

        private static IEnumerable<string> Refs(XmlElement element, string name) => element.SelectNodes(name).Cast<XmlElement>().Select(e => e.GetAttribute("ref"));

        private static bool Between(XmlElement node, string name, double min, double max)
        {
            double value = double.Parse(node.GetAttribute(name), CultureInfo.InvariantCulture);
            return value >= min && value <= max;
        }

        private static string Number(double value) => value.ToString("0.0######", CultureInfo.InvariantCulture);
    }
}
