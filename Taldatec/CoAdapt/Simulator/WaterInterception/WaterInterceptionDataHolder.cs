/*
 * Holds, as an editor-made asset, every input the water interception calculator reads: design
 * parameters for each measure, a daily series of rain and evaporation, starting rain losses per
 * surface group, and seasonal factors. The calculator reads each value through the read-only
 * properties. It treats each meteorological row as one day, so the number of rows divided by 365
 * gives the number of simulated years.
 */
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Simulator.WaterInterception
{
    /// <summary>
    /// The attribute adds an entry to the editor's create menu, so instances can be made as assets.
    /// </summary>
    [CreateAssetMenu(fileName = "WaterInterceptionData", menuName = "ScriptableObjects/Water Interception Data")]
    public class WaterInterceptionDataHolder:ScriptableObject
    {
        [SerializeField]
        CalculationDataPack _absorbtionDitchData;

        [SerializeField]
        CalculationDataPack _rainGardenDataIsolated;

        [SerializeField]
        CalculationDataPack _rainGardenDataNotIsolated;

        [SerializeField]
        InfiltrationBasinData _infiltrationBasinData;

        [SerializeField]
        WaterBarrel _waterBarrelData;

        [SerializeField]
        GreenRoofs _greenRoofsIntensive;

        [SerializeField]
        GreenRoofs _greenRoofsExtensive;
        
        [SerializeField]
        SoakingWellData _soakingWellData;

        /// <summary>
        /// Indexed by a surface group number. The calculator reads entry 1 for impervious runoff, 2
        /// for garden area and 3 for grass, and also indexes it by each element's
        /// WaterInterceptionGroup.
        /// </summary>
        [SerializeField]
        float[] _startingRainLoss;
        /// <summary>
        /// Each row is one day, and its values are multiplied by 0.001 and an area in the
        /// calculator, so 730 rows count as two years.
        /// </summary>
        [SerializeField]
        MeteoRow[] _meteorologicalData;

        /// <summary>
        /// Every seasonal array is indexed by Mathf.FloorToInt((day % 365) / 10f), which gives 0 to
        /// 36, so each needs at least 37 entries.
        /// </summary>
        [SerializeField]
        float[] _greenRoofsWeeklyParameter;

        [SerializeField]
        float[] _pondWeeklyParameter;

        [SerializeField]
        float[] _rainGarderWeeklyParameter;

        [SerializeField]
        float[] _absorbtionDitchWeeklyParameter;
                                                                              
        /// <summary>
        /// The array properties return the stored arrays themselves, so a caller that writes into
        /// them changes the asset's data.
        /// </summary>
        public MeteoRow[] MeterologicalData => _meteorologicalData;
        public float[] StartingRainLoss => _startingRainLoss;
        public float[] GreenWoofWeeklyParameter => _greenRoofsWeeklyParameter;
        public float[] PondWeeklyParameter => _pondWeeklyParameter;
        public float[] RainGardenWeeklyParameter => _rainGarderWeeklyParameter;
        public float[] AbsorbtionDitchWeeklyParameter => _absorbtionDitchWeeklyParameter;
        public CalculationDataPack AbsorbtionDitchData => _absorbtionDitchData;
        public CalculationDataPack RainGardenDataIsolated => _rainGardenDataIsolated;
        public CalculationDataPack RainGardenDataNotisolated => _rainGardenDataNotIsolated;

        public InfiltrationBasinData InfiltrationBasin => _infiltrationBasinData;

        public WaterBarrel WaterBarrelData => _waterBarrelData;

        public GreenRoofs GreenRoofsIntensive=> _greenRoofsIntensive;
        public GreenRoofs GreenRoofsExtensive => _greenRoofsExtensive;

        public SoakingWellData SoakingWell => _soakingWellData;

        /// <summary>
        /// Shared by the absorption ditch and both rain garden variants. Depth and wall angle are
        /// divisors in the ditch calculation, so they must be nonzero.
        /// </summary>
        [Serializable]
        public struct CalculationDataPack
        {
            public float _ditchWidth;
            public float _dithDepth;
            public float _deepFiltrationValue;
            public float _wallFiltrationValue;
            public float _wallAngle;
            public float _rainDuration;
            public float _maxDialySum;
        }

        [Serializable]
        public struct GreenRoofs
        {
            /// <summary>
            /// Roof storage volume is 0.001 × area × thickness × porosity, and the starting content
            /// is that volume times _startingFillness.
            /// </summary>
            public float _thickness;
            public float _porosity;
            public float _startingFillness;
        }

        [Serializable]
        public struct InfiltrationBasinData
        {
            /// <summary>
            /// Angles are in degrees. The basin profile uses the shallow angle while the height
            /// above the bottom is at least _deepDepth, and the deep angle below that.
            /// </summary>
            public float _shallowAngle;
            public float _shallowDepth;
            public float _deepAngle;
            public float _deepDepth;
            /// <summary>
            /// The three thicknesses are summed into the basin depth, which is split into 0.01
            /// steps.
            /// </summary>
            public float _uvsThickness;
            public float _vuThickness;
            public float _vmThickness;
            public float _vrsInfiltrationValue;
            public float _vuInfiltrationValue;
            public float _vmInfiltrationValue;
            public float _waterUsage;
        }

        [Serializable]
        public struct MeteoRow
        {
            public float rain;
            public float evaporation;
        }

        [Serializable]
        public struct SoakingWellData
        {
            /// <summary>
            /// Diameter and Depth apply to each well and are scaled by the well count read from the
            /// map. Days with excess rain below MaxValue are accepted in full.
            /// </summary>
            public float Diameter;
            public float Depth;
            public float InfiltrationValue;
            public float RainDuration;
            public float MaxValue;
        }

        [Serializable]
        public struct WaterBarrel
        {
            /// <summary>
            /// Quantity times the shrub and tree area gives the barrel capacity. Season start and
            /// end are compared with the ten-day index, and BorderlineValue with the rain of the
            /// last three days.
            /// </summary>
            public float Quantity;
            public float WateringSeasonStart;
            public float WateringSeasonEnd;
            public float BorderlineValue;
            public float WateringAmount;
        }
    }
}
