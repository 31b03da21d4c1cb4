/*
 * Turns an element's integer weight into a concrete effect amount by looking it up in one of three
 * tables set in the inspector.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    [CreateAssetMenu(fileName = "WeightConversionData", menuName = "ScriptableObjects/Weight conversion data")]
    public class WeightConversionData : ScriptableObject
    {
        [SerializeField]
        private float[] _co2AbsorbtionValues;
        [SerializeField]
        private float[] _oxygenProductionValues;
        [SerializeField]
        private float[] _temperatureChangeValues;

        public float ConvertTemperature(int index)
        {
            // Weights are 1-based: weight 1 reads index 0, while weight 0 or a weight above the
            // table length throws.
            return _temperatureChangeValues[index - 1];
        }
        public float ConvertOxygen(int index)
        {
            return _oxygenProductionValues[index - 1];
        }
        public float ConvertCO2(int index)
        {
            return _co2AbsorbtionValues[index - 1];
        }
    }
}
