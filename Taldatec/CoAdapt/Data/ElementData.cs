using Taldatec.CoAdapt.Extensions;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    /// <summary>
    /// Editor-created asset describing one placeable element: its stats, build and upkeep costs,
    /// timing and where it may be placed.
    /// </summary>
    [CreateAssetMenu(fileName = "ElementData", menuName = "ScriptableObjects/ElementData", order = 0)]
    public class ElementData : ScriptableObject
    {
        /// <summary>
        /// Elements whose ID is in this list report IsPointType as true. A new ID not added here
        /// reports false.
        /// </summary>
        private static readonly ID[] pointIds = new ID[]
        {
            ID.bigDecidousTree,
            ID.mediumDecidousTree,
            ID.smallDecidousTree,
            ID.bigConiferousTree,
            ID.smallConiferousTree,
            ID.shrub,
            ID.rainwaterBarrel,
            ID.undergroundRainwaterStorageTank,
            ID.soakingWell,
            ID.trellisWithVegetation,
            ID.gardenWithwhiteRoof,
            ID.fountain,
            ID.birdBath,
            ID.composter,
            ID.pvOnGround,
            ID.solarLighting,
            ID.flatPlateSolar,
            ID.vaccumTubeSolar,
            ID.smallWindTurbine,
            ID.glycolWaterHeatPump,
            ID.biogasPlant
        };

        [SerializeField]
        private string _translationKeyPrefix;
        /// <summary>
        /// IsTagAllowed matches against these tags with exact, case-sensitive string equality. An
        /// empty array allows no tag.
        /// </summary>
        [SerializeField]
        public string[] _allowedAreaParentTags;

        [SerializeField]
        [Space(25f)]
        private ID _id;
        [SerializeField]
        private float _size;
        [SerializeField]
        private Sprite _icon;

        [SerializeField]
        [Space(20f)]
        private int _co2AbsorbtionWeight;
        [SerializeField]
        private float _co2AbsorbtionValue;
        [SerializeField]
        [Space(5f)]
        private int _temperatureModifierWeight;
        [SerializeField]
        private float _temperatureModifierValue;
        [SerializeField]
        [Space(5f)]
        private int _oxygenProductionWeight;
        [SerializeField]
        private float _oxygenProductionValue;
        [SerializeField]
        [Space(5f)]
        private int _biologicalDiversityModifier;
        [SerializeField]
        [Space(5f)]
        private float _electricPowerProductionValue;
        [SerializeField]
        [Space(5f)]
        private bool _recalculateWaterInterceptionOnChange;
        [SerializeField]
        private int _waterDrainageGroup;
        [SerializeField]
        private int _waterInterceptionIncrease;
        [SerializeField]
        [Space(5f)]
        private int _socialBenefitsLevel_1;
        [SerializeField]
        private int _socialBenefitsLevel_2;
        [SerializeField]
        private int _socialBenefitsLevel_3;
        [SerializeField]
        private int _socialBenefitsLevel_4;
        [SerializeField]
        private int _socialBenefitsLevel_5;
        [SerializeField]
        [Space(5f)]
        private int _heatPowerProductionWeight;
        [SerializeField]
        private int _electricPowerProductionWeight;

        [SerializeField]
        [Space(10f)]
        private float _productionCost;
        [SerializeField]
        private float _demolishCost;
        [SerializeField]
        [Space(5f)]
        private float _maintanceCost;

        [SerializeField]
        private float _productionTime;
        [SerializeField]
        private float _waitTimeBeforeStart;

        /// <summary>
        /// This is a linear scan of pointIds on every access. It is cheap because the list is short
        /// and fixed.
        /// </summary>
        public bool IsPointType => Array.Exists(pointIds, id => id == _id);
        /// <summary>
        /// The key uses the numeric value of the ID enum, so an ID with value 3 gives
        /// "game.elements[3]". Renumbering or reordering the enum changes every key.
        /// </summary>
        public string TranslationKey => "game.elements[" + (int)elementID + "]";

        public float CarbonDioxideAbsorbtion => _co2AbsorbtionValue;
        public float OxygenProduction => _oxygenProductionValue;
        public float TemperatatureModifier => _temperatureModifierValue;
        /// <summary>
        /// These flags test the weights, not the values. A nonzero value whose weight is 0 still
        /// reports false.
        /// </summary>
        public bool HasOxygenProduction => _oxygenProductionWeight > 0;
        public bool HasTemperatureModifier => _temperatureModifierWeight > 0;
        public bool HasCarbonDioxideAbsorbtion => _co2AbsorbtionWeight > 0;
        /// <summary>
        /// This reflects the recalculation flag only, not whether _waterInterceptionIncrease is
        /// nonzero.
        /// </summary>
        public bool HasWaterInterception => _recalculateWaterInterceptionOnChange;
        public bool HasBiologicalDiversity => _biologicalDiversityModifier > 0;
        /// <summary>
        /// This is true if any of the five levels is positive. Zero and negative levels do not
        /// count.
        /// </summary>
        public bool HasSocialBenefits => _socialBenefitsLevel_1 > 0
            || _socialBenefitsLevel_2 > 0
            || _socialBenefitsLevel_3 > 0
            || _socialBenefitsLevel_4 > 0
            || _socialBenefitsLevel_5 > 0;
        /// <summary>
        /// Either weight being positive is enough, and the power values themselves are not checked.
        /// </summary>
        public bool HasPowerProduction => _heatPowerProductionWeight > 0 || _electricPowerProductionWeight > 0;

        /// <summary>
        /// Weight of element when calculating temperature.
        /// </summary>
        public int TemperatureModifierWeight => _temperatureModifierWeight;

        /// <summary>
        /// Amount of energy element takes from nearby area's.
        /// </summary>
        public float EnergyConsumption => _electricPowerProductionValue;

        /// <summary>
        /// Weight of element when calculating oxygen production.
        /// </summary>
        public int OxygenProductionWeight => _oxygenProductionWeight;

        /// <summary>
        /// Weight of element when calculating carbondioxide absorbtion.
        /// </summary>
        public int CarbonDioxideAbsorbtionWeight => _co2AbsorbtionWeight;

        /// <summary>
        /// Value by which to modify biological diversity.
        /// </summary>
        public int BiologicalDiversityModifier => _biologicalDiversityModifier;

        /// <summary>
        /// Each level is exposed separately. SocialBenefitsN reads _socialBenefitsLevel_N.
        /// </summary>
        public int SocialBenefits1 => _socialBenefitsLevel_1;
        public int SocialBenefits2 => _socialBenefitsLevel_2;
        public int SocialBenefits3 => _socialBenefitsLevel_3;
        public int SocialBenefits4 => _socialBenefitsLevel_4;
        public int SocialBenefits5 => _socialBenefitsLevel_5;

        /// <summary>
        /// Which interception group should this element be handled in.
        /// </summary>
        public int WaterInterceptionGroup => _waterDrainageGroup;

        /// <summary>
        /// How much of interception should be covered by this element alone.
        /// </summary>
        public int WaterInterceptionIncrease => _waterInterceptionIncrease;

        /// <summary>
        /// Value taken from money when placing element.
        /// </summary>
        public float BuildCost => _productionCost;

        /// <summary>
        /// Value that we get back for removing an element.
        /// </summary>
        public float DemolishCost => _demolishCost;

        /// <summary>
        /// Value taken from money periodically from money for owing that element.
        /// </summary>
        public float MaintanceCost => _maintanceCost;

        /// <summary>
        /// How long should the wait time be before placing the element and production.
        /// </summary>
        public float BuildTimeDelay => _waitTimeBeforeStart;

        /// <summary>
        /// How long does the element take to build.
        /// </summary>
        public float BuildTimeCalculated => _productionTime;

        public ID elementID => _id;
        public float size => _size;
        public Sprite Icon => _icon;

        /// <summary>
        /// Returns false when the tag is absent or the array is empty.
        /// </summary>
        public bool IsTagAllowed(string tag)
        {
            return Array.Exists(_allowedAreaParentTags, t => t == tag);
        }
    }
}
