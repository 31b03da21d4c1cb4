/*
 * Holds a saved project as a tree of public, serializable fields with no behavior: the top-level
 * object refers to arrays of element records, nested mesh and texture records, and several data
 * structs, all declared as nested types. Many values are stored as strings or string arrays rather
 * than typed numbers, so the code that writes an instance and the code that reads it back must
 * agree on the text format. Reference fields and arrays stay null until they are filled, and
 * value-type members start zeroed.
 */
using System;
using Taldatec.CoAdapt.Data;

namespace Taldatec.CoAdapt.Saver {
    /// <summary>
    /// Each nested type below also carries this attribute, because serializers that check
    /// SerializableAttribute fail on an unmarked type reached through a field.
    /// </summary>
    [Serializable]
    public class CompressedSaveData {
        public long id;

        public Header h;
        public Surface[] s;
        public PointElement[] p;
        public LineElement[] l;
        public GridElement[] g;
        public AreaElement[] a;
        public BuildingElement[] b;

        public MapData md;
        public SimulationData sd;
        public CameraData cd;
        public StoryModeData smd;

        public int m;

        [Serializable]
        public class Header {
            public string nam;
            public int sid;
            public float la1, lo1;
            public float la2, lo2;

            public string lp;
        }

        [Serializable]
        public struct Surface {
            public Mesh m;
            public string p;
        }

        /// <summary>
        /// Base for the area, line and point records, so each of them carries Id and t ahead of its
        /// own fields. GridElement inherits this pair through PointElement.
        /// </summary>
        [Serializable]
        public class MapElement {
            public ID Id;
            public string t;
        }

        [Serializable]
        public class AreaElement : MapElement {
            public Mesh m;
            public string s;
        }

        [Serializable]
        public class LineElement : MapElement {
            public string[] P;
            public Mesh tm;
            public Mesh bm;
        }

        [Serializable]
        public class PointElement : MapElement {
            public string P;
            public string R;
        }

        [Serializable]
        public class GridElement : PointElement {
            public byte[] c;
            public string d;
        }

        /// <summary>
        /// This type does not derive from MapElement. Its Addon members repeat an ID plus a string
        /// instead of inheriting that pair.
        /// </summary>
        [Serializable]
        public class BuildingElement {
            public Addon p;
            public Addon r;
            public Addon w;
            public Mesh m;
            public string ws;
            public string h;
            public string rs;
            public string v;

            [Serializable]
            public class Addon {
                public ID id;
                public string t;
            }
        }

        /// <summary>
        /// A struct, so assigning it copies the two array references but not the arrays. Two copies
        /// then share and change the same elements.
        /// </summary>
        [Serializable]
        public struct Mesh {
            public string[] v;
            public int[] t;
        }

        [Serializable]
        public struct DictArray {
            public int i;
            public string f;
        }

        [Serializable]
        public struct MapData {
            public string d;
            public string es;
            public int egLen;
            public DictArray[] eg;
            public string c;
        }

        [Serializable]
        public struct SimulationData {
            public string avgT;
            public string o2;
            public string co2;
            public string en;
            public string enMod;
            public string h20;
            public string[] bio;
            public string bioAvg;
            public string[] soc;
            public string socAvg;
            public string cost;
            public string costMod;
            public Texture tmap;
            public Texture stmap;
        }

        [Serializable]
        public struct CameraData {
            public string p, r, z;
        }

        [Serializable]
        public struct StoryModeData {
            public int id;
            public int tm;
            public int tk;
            public float ct;
            public float ce;
        }

        [Serializable]
        public struct Texture {
            public int w;
            public string p;
        }
    }
}
