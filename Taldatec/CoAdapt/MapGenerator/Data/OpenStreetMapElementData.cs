/*
 * Shape record with a long Id; Contours (vertex rings) start empty, while Holes stays null until
 * assigned.
 */
using System.Collections.Generic;
using TriangleNet.Geometry;

namespace Taldatec.CoAdapt.MapGenerator.Data
{
    public class OpenStreetMapElementData
    {
        public long Id;
        public List<List<Vertex>> Contours;
        public List<List<Vertex>> Holes;

        public OpenStreetMapElementData()
        {
            Contours = new List<List<Vertex>>();
        }
    }
}
