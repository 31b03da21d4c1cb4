/*
 * Selects meadow ways and multipolygon relations from OpenStreetMap XML and hands them to the
 * inherited flat-surface loading; it also holds an int pair that can be compared and swapped.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.Jobs;
using Taldatec.Extensions;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap {
    [Serializable]
    public class IndexesPair : IEquatable<IndexesPair> {
        public int FirstIndex;
        public int SecondIndex;

        public IndexesPair(int firstIndex, int secondIndex) {
            FirstIndex = firstIndex;
            SecondIndex = secondIndex;
        }
        
        /// <summary>
        /// Compares field by field, so two separate instances that both hold 3 and 5 are equal.
        /// </summary>
        public bool Equals(IndexesPair other) {
            return FirstIndex.Equals(other.FirstIndex) && SecondIndex.Equals(other.SecondIndex);
        }

        public void Swap() {
            (FirstIndex, SecondIndex) = (SecondIndex, FirstIndex);
        }
    }
    
    public class MeadowElementsBuilder : FlatSurfaceElementsBuilder {
        const string XPATH_MEADOW_TAGS = "@v=\"meadow\"";

        /// <summary>
        /// Replaces the inherited height offset with 0.05 when Unity wakes the component.
        /// </summary>
        void Awake() {
            _flatElementHeightOffset = 0.05f;
        }
        
        #region Load

        public void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource) {
            // Only the v attribute is tested, so a way counts if any of its tags has the value
            // meadow, whatever the key. A relation also needs a single tag with k type and v
            // multipolygon. The node query itself runs inside Task.Run, off the calling thread.
            _loadDataTask = Task.Run(() => LoadData(data.SelectNodes($"//way[tag[{XPATH_MEADOW_TAGS}]]| " +
                                                                     $"//relation[tag[@k=\"type\"][@v=\"multipolygon\"] and tag[{XPATH_MEADOW_TAGS}]]"),
                                                    cancelationTokenSource));
        }

        #endregion
    }
}
