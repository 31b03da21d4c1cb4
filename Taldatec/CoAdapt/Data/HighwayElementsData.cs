/*
 * Holds one editor-created asset that pairs element data with a render material for each of ten
 * road surface kinds. Callers pick a surface through its read-only property, then read the element
 * data and the material from the returned pair.
 */
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    [CreateAssetMenu(fileName = nameof(HighwayElementsData), menuName = "ScriptableObjects/" + nameof(HighwayElementsData), order = 0)]
    public class HighwayElementsData : ScriptableObject
    {
        [SerializeField]
        private HighwayElementData _asphalt;
        [SerializeField]
        private HighwayElementData _unpaved;
        [SerializeField]
        private HighwayElementData _paved;
        [SerializeField]
        private HighwayElementData _ground;
        [SerializeField]
        private HighwayElementData _concrete;
        [SerializeField]
        private HighwayElementData _pavingStones;
        [SerializeField]
        private HighwayElementData _gravel;
        [SerializeField]
        private HighwayElementData _grass;
        [SerializeField]
        private HighwayElementData _sand;
        [SerializeField]
        private HighwayElementData _sett;

        public HighwayElementData Asphalt => _asphalt;
        public HighwayElementData Unpaved => _unpaved;
        public HighwayElementData Paved => _paved;
        public HighwayElementData Ground => _ground;
        public HighwayElementData Concrete => _concrete;
        public HighwayElementData PavingStones => _pavingStones;
        public HighwayElementData Gravel => _gravel;
        public HighwayElementData Grass => _grass;
        public HighwayElementData Sand => _sand;
        public HighwayElementData Sett => _sett;
    }

    /// <summary>
    /// Serializable so Unity saves these two fields as part of the containing HighwayElementsData
    /// asset and shows them in its inspector.
    /// </summary>
    [Serializable]
    public class HighwayElementData
    {
        [SerializeField]
        private ElementData _elementData;
        [SerializeField]
        private Material _material;

        /// <summary>
        /// The referenced ElementData asset is shared, not copied, so editing it changes every
        /// surface that points to it.
        /// </summary>
        public ElementData ElementDataReference => _elementData;
        public Material Material => _material;
    }
}
