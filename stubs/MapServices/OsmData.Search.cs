// Stand-in for OpenStreetMap's place search (Nominatim): the named elements of the hand-made map file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Xml;

namespace MapServices
{
    public partial class OsmData
    {
        /// <summary>As Nominatim's search with format=json: each node, way or relation whose name holds the query (any
        /// case), with the centre and the bounding box of its nodes; "[]" when none.</summary>
        public byte[] Search(string query)
        {
            query = query?.Trim() ?? "";
            var places = new List<object>();
            foreach (XmlElement element in _nodes.Concat(_ways).Concat(_relations))
            {
                string name = Tag(element, "name");
                if (query.Length == 0 || name == null || !name.Contains(query, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                XmlElement[] nodes = NodesOf(element).ToArray();
                double[] lats = nodes.Select(n => double.Parse(n.GetAttribute("lat"), CultureInfo.InvariantCulture)).ToArray();
                double[] lons = nodes.Select(n => double.Parse(n.GetAttribute("lon"), CultureInfo.InvariantCulture)).ToArray();
                XmlElement kind = element.SelectNodes("tag").Cast<XmlElement>().FirstOrDefault(t => t.GetAttribute("k") != "name");
                // Unlike Nominatim, place_id here is just the result's position counting from 1,
                // importance is always 0.5, place_rank and addresstype depend only on whether the
                // element is a node, and display_name is the bare name rather than Nominatim's
                // full address.
                places.Add(new
                {
                    place_id = places.Count + 1,
                    licence = "Data © OpenStreetMap contributors, ODbL 1.0. https://osm.org/copyright",
                    osm_type = element.Name,
                    osm_id = long.Parse(Id(element), CultureInfo.InvariantCulture),
                    lat = Number((lats.Min() + lats.Max()) / 2),
                    lon = Number((lons.Min() + lons.Max()) / 2),
                    @class = kind?.GetAttribute("k") ?? "place",
                    type = kind?.GetAttribute("v") ?? "yes",
                    place_rank = element.Name == "node" ? 16 : 26,
                    importance = 0.5,
                    addresstype = element.Name == "node" ? "city" : "road",
                    name,
                    display_name = name,
                    boundingbox = new[] { Number(lats.Min()), Number(lats.Max()), Number(lons.Min()), Number(lons.Max()) }
                });
            }
            return JsonSerializer.SerializeToUtf8Bytes(places);
        }

        private static string Tag(XmlElement element, string key) =>
            element.SelectNodes("tag").Cast<XmlElement>().FirstOrDefault(t => t.GetAttribute("k") == key)?.GetAttribute("v");

        /// <summary>A node itself, a way's nodes, a relation's member nodes and the nodes of its member ways.</summary>
        private IEnumerable<XmlElement> NodesOf(XmlElement element)
        {
            if (element.Name == "node")
            {
                return new[] { element };
            }
            IEnumerable<XmlElement> members = element.Name == "way"
                ? Refs(element, "nd").Select(id => _nodes.First(n => Id(n) == id))
                : element.SelectNodes("member").Cast<XmlElement>().Select(m => (m.GetAttribute("type") == "way" ? _ways : _nodes).FirstOrDefault(e => Id(e) == m.GetAttribute("ref")));
            return members.Where(e => e != null).SelectMany(NodesOf);
        }
    }
}
