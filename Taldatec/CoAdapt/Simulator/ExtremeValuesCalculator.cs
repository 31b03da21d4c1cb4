/*
 * Computes minimum and maximum bounds for each simulation metric and stores each pair in
 * SimulationData as a SimulationData.MinMax. The inputs are the map's split into building,
 * green-building and other area, plus tuning values from an ExtremesCalculationData asset.
 * CalculateExtremeValues asks MapData for the area split once and passes the same tuple to each
 * metric method that needs it. Biodiversity and social benefits use only fixed values, and water
 * interception asks WaterInterceptionCalculator for drainage. Nothing runs on its own: a caller
 * must invoke CalculateExtremeValues once the map exists, and again whenever its areas change.
 */
using Taldatec.CoAdapt.Data;
using System.Collections;
using UnityEngine;


namespace Taldatec.CoAdapt.Simulator
{

    public class ExtremeValuesCalculator : MonoBehaviour
    {
        [SerializeField] private MapData _mapData;
        [SerializeField] private WaterInterceptionCalculator _waterInterceptionCalculator;
        [SerializeField] private ExtremesCalculationData _extremeCalculationDatas;
        [SerializeField] private SimulationData _simulationData;

        /// <summary>
        /// Only waits half a second and then ends, so it prepares nothing the other methods depend
        /// on.
        /// </summary>
        private IEnumerator Start()
        {
            // wait for start up routines to finish somehow
            yield return new WaitForSeconds(0.5f);
        }
        /// <summary>
        /// Each metric method writes its own extremas property and only reads the split taken just
        /// before, so their order does not affect the results.
        /// </summary>
        public void CalculateExtremeValues()
        {
            (float buildingAreas, float greenbuildingAreas, float areas) buildings;
            _mapData.SplitToBuildingAndNonBuildingAreas(out buildings);
            CalculateTemperature(buildings);
            CalculateCO2Absorbtion(buildings);
            CalculateOxygenProduction(buildings);
            CalculateBiologicalDiversity();
            CalculateWaterInterception();
            CalculateEnergyConsumption(buildings);
            CalculateSocialBenefits();
            CalculateMaintenecCosts(buildings);
        }
        private void CalculateMaintenecCosts((float buildingAreas, float greenbuildingAreas, float areas) splitedAreas)
        {
            // Bounds scale with area. With 10 building units, 40 area units, MaxBuildingCosts 5
            // and MaxAreaCosts 2, the maximum is 50 + 80 = 130. The minimum applies the allowed
            // rates the same way, and green-building area is not counted.
            float maximum = (splitedAreas.buildingAreas * _extremeCalculationDatas.MaxBuildingCosts) + (_extremeCalculationDatas.MaxAreaCosts * splitedAreas.areas);
            float minimum = splitedAreas.buildingAreas * _extremeCalculationDatas.AllowedBuildingCosts + (splitedAreas.areas *  _extremeCalculationDatas.AllowedAreaCosts);
           _simulationData.MaintenceCostsExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateSocialBenefits()
        {
            float minimum = 0f;
            float maximum = _extremeCalculationDatas.OptimalBenefitsValue;

            _simulationData.SocialBenefitsExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateEnergyConsumption((float buildingAreas, float greenbuildingAreas, float areas) splitedAreas)
        {
            // Solar output from green-building area is subtracted only from the minimum. The
            // minimum drops below zero when panel output exceeds consumption: 10 × 3 − 20 × 2 =
            // −10.
            float minimum = (splitedAreas.buildingAreas * _extremeCalculationDatas.MaximumEnergyConsumption) - (splitedAreas.greenbuildingAreas * _extremeCalculationDatas.MaximumSolarPanelProduction);
            float maximum = (splitedAreas.buildingAreas * _extremeCalculationDatas.MaximumEnergyConsumption);

            _simulationData.EnergyConsumptionExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateWaterInterception()
        {
            float minimum = 0f;
            // The ceiling is the optimal share of total drainage, for example 500 × 0.6 = 300. The
            // floor is zero.
            float maximum = _waterInterceptionCalculator.CalculateDrainage() * _extremeCalculationDatas.OptimalInterceptionPercentage;

            _simulationData.WaterInterceptionExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateBiologicalDiversity()
        {
            float minimum = 0;
            float maximum = _extremeCalculationDatas.OptimalBenefitsValue;

            _simulationData.BiologicaldiersityExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateOxygenProduction((float buildingAreas, float greenbuildingAreas, float areas) splitedAreas)
        {
            float minimum = 0f;
            // Green-building area does not enter this maximum or the CO2 one; only building and
            // plain area are weighted.
            float maximum = (splitedAreas.buildingAreas * _extremeCalculationDatas.OxygenBuildingMultiplier) + (splitedAreas.areas * _extremeCalculationDatas.OxygenAreaMultiplier);

            _simulationData.OxygenProductionExtremas = new SimulationData.MinMax(minimum, maximum);
        }

        private void CalculateCO2Absorbtion((float buildingAreas, float greenBuildingAreas, float areas) splitedAreas)
        {
            // presuming practically zero CO2 absorbtion is the perfect case
            float minimum = 0f;
            float maximum = (splitedAreas.buildingAreas * _extremeCalculationDatas.CO2BuildingMultiplier) + (splitedAreas.areas * _extremeCalculationDatas.CO2AreaMultiplier);

            _simulationData.CO2AbsorbtionExtremas = new SimulationData.MinMax(minimum, maximum);
        }
        private void CalculateTemperature((float buildingAreas, float greenBuildingAreas, float areas) splitedAreas)
        {
            float minimum = GetLowestTemperatureValue(splitedAreas);
            float maximum = GetHighestTemperatureValue(splitedAreas);

            _simulationData.AverageTemperatureExtremas = new SimulationData.MinMax(minimum, maximum);
        }
        private float GetLowestTemperatureValue((float buildingAreas, float greeenbuildingAreas, float areas) areas)
        {
            // Area-weighted mean of the two minimum temperatures, with green-building area left
            // out. For example, 30 building units at 20 and 70 area units at 15 give (600 + 1050)
            // / 100 = 16.5. With no building or plain area, the float division is 0/0 and yields
            // NaN.
            float weightOfAreas = ((areas.buildingAreas * _extremeCalculationDatas.BuildingMinTemperature) + (areas.areas * _extremeCalculationDatas.AreaMinTemperature)) / (areas.buildingAreas + areas.areas);

            return weightOfAreas;
        }
        private float GetHighestTemperatureValue((float buildingAreas, float greeenbuildingAreas, float areas) areas)
        {
            // Same weighting as the lowest value, using the maximum temperatures instead.
            float weightOfAreas = (areas.buildingAreas * _extremeCalculationDatas.BuildingMaxTemperature + areas.areas * _extremeCalculationDatas.AreaMaxTemperature) / (areas.buildingAreas + areas.areas); 

            return weightOfAreas;
        }
    }
}
