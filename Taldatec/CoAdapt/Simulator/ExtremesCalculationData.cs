/*
 * A designer-edited asset that holds reference values for the simulation's temperature, oxygen,
 * CO2, biodiversity, cost, energy, social benefit and water measures. It is created from the asset
 * menu and filled in the Inspector. Most getters return a single field, but the area getters for
 * oxygen, CO2, maximum costs and allowed costs return sums of several fields.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Simulator
{
    /// <summary>
    /// Adds an "Extremes Calculation data" entry under ScriptableObjects in the asset creation
    /// menu.
    /// </summary>
    [CreateAssetMenu(fileName = "ExtremesCalculationData", menuName = "ScriptableObjects/Extremes Calculation data")]
    public class ExtremesCalculationData : ScriptableObject
    {
        /// <summary>
        /// Header and Space only group the fields in the Inspector and have no effect at runtime.
        /// </summary>
        [Header("Temperature")]
        [SerializeField] private float _areaMinTemperature;

        [SerializeField] private float _areaMaxTemperature;

        [Space(5)] 
        [SerializeField] private float _buildingMinTemperature;

        [SerializeField] private float _buildingMaxTemperature;

        // Getters
        public float AreaMinTemperature => _areaMinTemperature;

        public float BuildingMinTemperature => _buildingMinTemperature;

        public float AreaMaxTemperature => _areaMaxTemperature;

        public float BuildingMaxTemperature => _buildingMaxTemperature;

        [Header("Oxygen production")]
        [SerializeField] private float _optimalProductionByTrees;

        [SerializeField] private float _optimalProductionByGrass;

        /// <summary>
        /// Grass and tree production are summed into one area value by OxygenAreaMultiplier, for
        /// example 2 plus 5 gives 7. The building value stays separate.
        /// </summary>
        [SerializeField] private float _OptimalProductionByBuildings;

        // Getters
        public float OxygenAreaMultiplier => _optimalProductionByGrass + _optimalProductionByTrees;
        public float OxygenBuildingMultiplier => _OptimalProductionByBuildings;

        [Header("Carbon Dioxide production")]
        [SerializeField] private float _optimalAbsorbtionByTrees;

        [SerializeField] private float _optimalAbsorbtionByGrass;

        [SerializeField] private float _OptimalAbsorbtionByBuildings;

        // Getters
        public float CO2AreaMultiplier => _optimalAbsorbtionByGrass + _optimalAbsorbtionByTrees;

        /// <summary>
        /// The area CO2 value likewise adds grass and tree absorption.
        /// </summary>
        public float CO2BuildingMultiplier => _OptimalAbsorbtionByBuildings;

        [Header("Biological Diversity")]
        [SerializeField] private float _optimalBiodiversityValue;

        public float OptimalBiodiversity => _optimalBiodiversityValue;

        [Header("Maintance costs")]
        [SerializeField] private float _maxBuildingCostsMultiplier;

        [SerializeField] private float _maxAreaCostMultiplier;

        [SerializeField] private float _maxTreesCostMultiplier;


        [SerializeField] private float _maxAdditionalThingsCostMultiplier;
        public float MaxBuildingCosts => _maxBuildingCostsMultiplier;
        /// <summary>
        /// Area cost combines area, additional-things and tree values, for example 1 plus 0.5 plus
        /// 2 gives 3.5. The building cost is a single value.
        /// </summary>
        public float MaxAreaCosts => _maxAreaCostMultiplier + _maxAdditionalThingsCostMultiplier + _maxTreesCostMultiplier;

        [SerializeField] private float _allowedlBuildingCostMultiplier;

        [SerializeField] private float _allowedAreaCostMultilier;

        [SerializeField] private float _allowedTreesCostMultiplier;

        [SerializeField] private float _allowedAdditionalThingsCostMultiplier;
        
        public float AllowedBuildingCosts => _allowedlBuildingCostMultiplier;
        /// <summary>
        /// Follows the same three-way sum as MaxAreaCosts, using the allowed values instead of the
        /// maximums.
        /// </summary>
        public float AllowedAreaCosts => _allowedAreaCostMultilier + _allowedAdditionalThingsCostMultiplier + _allowedTreesCostMultiplier;

        [Header("Energy Consumption")]
        [SerializeField] private float _maximumSolarPanelProduction;

        [SerializeField] private float _maximumEnergyConsumption;

        // Getters
        public float MaximumSolarPanelProduction => _maximumSolarPanelProduction;

        public float MaximumEnergyConsumption => _maximumEnergyConsumption;

        [Header("Social Benefits")]
        [SerializeField] private float _optimalBenefits;

        public float OptimalBenefitsValue => _optimalBenefits;

        [Header("Water Interception")]
        [SerializeField] private float _optimalInterceptionPercantage;

        public float OptimalInterceptionPercentage => _optimalInterceptionPercantage;
    }
}
