using UnityEngine;

namespace Taldatec.CoAdapt.Simulator
{
    [CreateAssetMenu(fileName = "CalculationData", menuName = "ScriptableObjects/Calculation Data")]
    public class CalculationDataHolder : ScriptableObject
    {
        [Header("Temperature")]
        // temperature of a cell with nothing on it that changes it
        [SerializeField] private float _averageTemperature;
        // the temperature map spans from the minimum temperature over the range (0..1 in the map)
        [SerializeField] private float _minimumTemperature;
        /// <summary>
        /// Divides every conversion between temperature and the map value, so it must not be zero.
        /// For example, minimum 10 and range 30 put 25 at 0.5.
        /// </summary>
        [SerializeField] private float _temperatureRange;

        public float AverageTemperature => _averageTemperature;
        public float MinimumTemperature => _minimumTemperature;
        public float TemperatureRange => _temperatureRange;
    }
}
