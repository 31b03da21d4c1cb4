/*
 * Holds a snapshot of the simulation indicators and the temperature map, with one read/write
 * property per value and no change notifications. A fresh instance from
 * SimulationData.SetupStartingData starts with zero values and a null map.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    public class StartingSimulationData
    {
        /// <summary>
        /// Holds the texture reference as given, so changes made to that texture elsewhere also
        /// show here.
        /// </summary>
        Texture2D _temperatureMap;

        float _averageTemperature;
        float _oxygenProduction;
        float _carbonDioxideAbsorbtion;
        float _energyConsumption;
        float _waterInterception;
        float _biologicalDiversityAverage;
        float _socialBenefitsAverage;
        /// <summary>
        /// Unlike SimulationData, this stores no modifier or multiplier, so the value set here is
        /// the only figure kept.
        /// </summary>
        float _maintenaceCosts;

        public Texture2D TemperatureMap { get => _temperatureMap; set => _temperatureMap = value; }

        public float AverageTemperature { get => _averageTemperature; set => _averageTemperature = value; }
        public float OxygenProduction { get => _oxygenProduction; set => _oxygenProduction = value; }
        public float CarbonDioxideAbsorbtion { get => _carbonDioxideAbsorbtion; set => _carbonDioxideAbsorbtion = value; }
        public float EnergyConsumption { get => _energyConsumption; set => _energyConsumption = value; }
        public float WaterInterception { get => _waterInterception; set => _waterInterception = value; }
        public float BiologicalDiversityAverage { get => _biologicalDiversityAverage; set => _biologicalDiversityAverage = value; }
        public float SocialBenefitsAverage { get => _socialBenefitsAverage; set => _socialBenefitsAverage = value; }
        public float MaintanceCosts { get => _maintenaceCosts; set => _maintenaceCosts = value; }


    }
}
