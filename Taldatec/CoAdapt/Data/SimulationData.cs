/*
 * Holds the current environmental indicators of the simulation on a scene object and pushes each
 * change to listeners through public delegate fields. Setting an indicator stores it and invokes
 * its update delegate. Energy and maintenance listeners instead receive totals that include a
 * separate modifier and multiplier. Setting an extremas pair invokes the min/max delegate and then
 * re-sends the current value. Biodiversity and social benefits live in per-category arrays, and
 * the temperature map is turned into sprites on request.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Data
{
    public class SimulationData : MonoBehaviour
    {
        /// <summary>
        /// Holds five values, one per biological diversity category, read and written by index;
        /// out-of-range indexes throw.
        /// </summary>
        float[] _biologicalDiversity = new float[5];
        /// <summary>
        /// Rows are categories and columns are benefit levels 1 to 5, stored at indexes 0 to 4;
        /// GetSocialBenefitsCategories reads exactly five rows and five columns.
        /// </summary>
        float[,] _socialBenefits = new float[5, 5];

        /// <summary>
        /// Serializable so the pair can appear in the inspector. Because it is a struct, the
        /// Extremas getters return copies: changing a copy fires nothing, and the pair must be
        /// written back through the setter.
        /// </summary>
        [System.Serializable]
        public struct MinMax
        {
            public float Minimum;
            public float Maximum;

            public MinMax(float min, float max)
            {
                Minimum = min;
                Maximum = max;
            }
        }

        public delegate void DataUpdatedEvent(float value);

        /// <summary>
        /// These are public delegate fields, not events, so any code can invoke them or replace
        /// every subscriber with a plain assignment; use += to add a listener.
        /// </summary>
        public DataUpdatedEvent OnTemperatureUpdated;
        public DataUpdatedEvent OnOxygenProductionUpdated;
        public DataUpdatedEvent OncarbonDioxideAbsorbtionUpdated;
        public DataUpdatedEvent OnEnergyConsumptionUpdated;
        public DataUpdatedEvent OnWaterIntersectionUpdated;
        public DataUpdatedEvent OnBiologicalDiversityUpdated;
        public DataUpdatedEvent OnSocialBenefitsAverageUpdated;
        public DataUpdatedEvent OnMaintenaceCostsUpdated;

        public delegate void MinMaxUpdatedEvent(float min, float max);

        /// <summary>
        /// Each is fired by its Extremas setter with the new range, always before the matching
        /// value delegate is re-fired.
        /// </summary>
        public MinMaxUpdatedEvent OnTemperatureUpdatedMinMax;
        public MinMaxUpdatedEvent OnOxygenProductionUpdatedMinMax;
        public MinMaxUpdatedEvent OncarbonDioxideAbsorbtionUpdatedMinMax;
        public MinMaxUpdatedEvent OnEnergyConsumptionUpdatedMinMax;
        public MinMaxUpdatedEvent OnWaterIntersectionUpdatedMinMax;
        public MinMaxUpdatedEvent OnBiologicalDiversityUpdatedMinMax;
        public MinMaxUpdatedEvent OnSocialBenefitsAverageUpdatedMinMax;
        public MinMaxUpdatedEvent OnMaintenaceCostsUpdatedMinMax;

        public delegate void TemperatureMapUpdatedEvent(Sprite heatmap, Sprite legend);

        public TemperatureMapUpdatedEvent OnTemperatureMapUpdated;
        private Texture2D _temperatureMap;
        private Texture2D _temperatureMapLegend;
        /// <summary>
        /// Holds the sprite from the last InvokeTemperatureMapUpdatedEvent call; the next call
        /// destroys it together with its texture.
        /// </summary>
        private Sprite _temperatureMapSprite;
        /// <summary>
        /// Starts at 1, so maintenance totals equal the raw costs until a multiplier is set.
        /// </summary>
        private float _maintenceCostMultiplier = 1f; 

        private float _averageTemperature;
        private float _oxygenProduction;
        private float _carbonDioxideAbsorbtion;
        private float _energyConsumption;
        /// <summary>
        /// Added on top of the raw consumption in the delegate value and in TotalEnergyConsumption,
        /// but not in the EnergyConsumption getter.
        /// </summary>
        private float _energyConsumptionModifier;
        private float _waterInterception;
        private float _biologicalDiversityAverage;
        private float _socialBenefitsAverage;
        private float _maintenaceCosts;
        private float _maintanceCostModifier;

        private MinMax _averageTemperatureExtremas;
        private MinMax _oxygenProductionExtremas;
        private MinMax _co2AbsorbtionExtremas;
        private MinMax _energyConsumptionExtremas;
        private MinMax _waterInterceptionExtremas;
        private MinMax _biologicaldiersityExtremas;
        private MinMax _socialBenefitsExtremas;
        private MinMax _maintenceCostsExtremas;

        /// <summary>
        /// Null until SetupStartingData is called.
        /// </summary>
        private StartingSimulationData _startingData;
        public StartingSimulationData StartingData => _startingData;

        public Texture2D TemperatureMap { get => _temperatureMap; set => _temperatureMap = value; }
        public Texture2D TemperatureMapLegend { get => _temperatureMapLegend; set => _temperatureMapLegend = value; }

        public float AverageTemperature
        {
            get => _averageTemperature;

            set
            {
                _averageTemperature = value;
                OnTemperatureUpdated?.Invoke(value);
            }
        }
        public float OxygenProduction
        {
            get => _oxygenProduction;

            set
            {
                _oxygenProduction = value;
                OnOxygenProductionUpdated?.Invoke(value);
            }
        }
        public float CarbonDioxideAbsorbtion
        {
            get => _carbonDioxideAbsorbtion;

            set
            {
                _carbonDioxideAbsorbtion = value;
                OncarbonDioxideAbsorbtionUpdated?.Invoke(value);
            }
        }
        public float EnergyConsumption
        {
            get => _energyConsumption;

            set
            {
                _energyConsumption = value;
                // Listeners get the total: a raw 40 with a modifier of 5 reports 45, while the
                // getter still returns 40.
                OnEnergyConsumptionUpdated?.Invoke(value + _energyConsumptionModifier);
            }
        }

        public float EnergyConsumptionModifier
        {
            get => _energyConsumptionModifier;
            
            set
            {
                // Changing the modifier fires nothing; listeners see it only the next time
                // EnergyConsumption or EnergyConsumptionExtremas is set.
                _energyConsumptionModifier = value;
            }
        }

        public float TotalEnergyConsumption => _energyConsumption + _energyConsumptionModifier;

        public float WaterInterception
        {
            get => _waterInterception;

            set
            {
                _waterInterception = value;
                OnWaterIntersectionUpdated?.Invoke(value);
            }
        }

        public float BiologicalDiversityAverage
        {
            get => _biologicalDiversityAverage;

            set
            {
                _biologicalDiversityAverage = value;
                OnBiologicalDiversityUpdated?.Invoke(value);
            }
        }

        public float SocialBenefitsAverage
        {
            get => _socialBenefitsAverage;

            set
            {
                _socialBenefitsAverage = value;
                OnSocialBenefitsAverageUpdated?.Invoke(value);
            }
        }

        public float MaintanceCosts
        {
            get => _maintenaceCosts;

            set
            {
                _maintenaceCosts = value;
                // Example: costs of 100, a multiplier of 1.5 and a modifier of 20 report 100 × 1.5
                // + 20 = 170, while the getter still returns 100.
                OnMaintenaceCostsUpdated?.Invoke(value * _maintenceCostMultiplier + _maintanceCostModifier);
            }
        }

        public float CostsModifier
        {
            get => _maintanceCostModifier;

            set
            {
                // Like the multiplier below, changing this fires nothing until MaintanceCosts or
                // MaintenceCostsExtremas is set again.
                _maintanceCostModifier = value;
            }
        }

        public float CostsMultiplier
        {
            get => _maintenceCostMultiplier;

            set
            {
                _maintenceCostMultiplier = value;
            }
        }

        public float TotalMaintanceCosts => _maintenaceCosts * _maintenceCostMultiplier + _maintanceCostModifier;

        public MinMax AverageTemperatureExtremas
        {
            get => _averageTemperatureExtremas;

            set
            {
                _averageTemperatureExtremas = value;
                OnTemperatureUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                // Re-sends the unchanged current value after the new range, so a listener that
                // handles both sees the value against the updated range.
                OnTemperatureUpdated?.Invoke(_averageTemperature);
            }
        }
        public MinMax OxygenProductionExtremas
        {
            get => _oxygenProductionExtremas;

            set
            {
                _oxygenProductionExtremas = value;
                OnOxygenProductionUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                OnOxygenProductionUpdated?.Invoke(_oxygenProduction);

            }
        }
        public MinMax CO2AbsorbtionExtremas
        {
            get => _co2AbsorbtionExtremas;

            set
            {
                _co2AbsorbtionExtremas = value;
                OncarbonDioxideAbsorbtionUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                OncarbonDioxideAbsorbtionUpdated?.Invoke(_carbonDioxideAbsorbtion);
            }
        }
        public MinMax EnergyConsumptionExtremas
        {
            get => _energyConsumptionExtremas;

            set
            {
                _energyConsumptionExtremas = value;
                OnEnergyConsumptionUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                // Sends the total including the modifier, matching what the EnergyConsumption
                // setter reports.
                OnEnergyConsumptionUpdated?.Invoke(TotalEnergyConsumption);
            }
        }
        public MinMax WaterInterceptionExtremas
        {
            get => _waterInterceptionExtremas;

            set
            {
                _waterInterceptionExtremas = value;
                OnWaterIntersectionUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                OnWaterIntersectionUpdated?.Invoke(_waterInterception);
            }
        }
        public MinMax BiologicaldiersityExtremas
        {
            get => _biologicaldiersityExtremas;

            set
            {
                _biologicaldiersityExtremas = value;
                OnBiologicalDiversityUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                OnBiologicalDiversityUpdated?.Invoke(_biologicalDiversityAverage);
            }
        }
        public MinMax SocialBenefitsExtremas
        {
            get => _socialBenefitsExtremas;

            set
            {
                _socialBenefitsExtremas = value;
                OnSocialBenefitsAverageUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                OnSocialBenefitsAverageUpdated?.Invoke(_socialBenefitsAverage);
            }
        }

        public MinMax MaintenceCostsExtremas
        {
            get => _maintenceCostsExtremas;

            set
            {
                _maintenceCostsExtremas = value;
                OnMaintenaceCostsUpdatedMinMax?.Invoke(value.Minimum, value.Maximum);
                // Sends the multiplied and offset total, matching what the MaintanceCosts setter
                // reports.
                OnMaintenaceCostsUpdated?.Invoke(TotalMaintanceCosts);
            }
        }

        public float BiologicalDiveristyLength => _biologicalDiversity.Length;
        /// <summary>
        /// Length on a two-dimensional array counts every cell, so this is 25 for the default 5 by
        /// 5 array, not the number of categories.
        /// </summary>
        public float SocialBenefitsLength => _socialBenefits.Length;

        /// <summary>
        /// index selects the category row and weight selects the level column; both are zero-based.
        /// </summary>
        public float GetSocialBenefits(int index, int weight)
        {
            return _socialBenefits[index, weight];
        }

        public void SetSocialBenefits(float[,] benefits)
        {
            // Keeps the caller's array reference rather than a copy, so later changes on either
            // side are shared; both getters return this same reference.
            _socialBenefits = benefits;
        }

        public float[,] GetSocialBenefits()
        {
            return _socialBenefits;
        }

        /// <summary>
        /// Returns, for each category, the mean level from 1 to 5, weighted by the value stored at
        /// each level. A row of all zeros yields 0 instead of dividing by zero.
        /// </summary>
        public float[] GetSocialBenefitsCategories()
        {
            float[] benefitCategories = new float[5];
            for (int i = 0; i < 5; i++)
            {
                float sum = 0;
                float weights = 0;
                for (int j = 0; j < 5; j++)
                {
                    // Example: a row of 2, 0, 0, 0, 2 gives (1 × 2 + 5 × 2) / (2 + 2) = 3.
                    sum += (j + 1) * _socialBenefits[i, j];
                    weights += _socialBenefits[i, j];
                }
                benefitCategories[i] = weights == 0 ? 0 : sum / weights;
            }
            return benefitCategories;

        }

        public void SetSocialBenefits(int index, int weight, float value)
        {
            _socialBenefits[index, weight] = value;
        }

        public float GetBiologicalDiversity(int index)
        {
            return _biologicalDiversity[index];
        }

        public void SetBiologicalDiveristy(int index, float value)
        {
            _biologicalDiversity[index] = value;
        }

        public void SetBiologicalDiveristy(float[] diversity)
        {
            // Like SetSocialBenefits, this stores the given array by reference; if the array is
            // shorter than an index used later, the indexed accessors throw.
            _biologicalDiversity = diversity;
        }

        /// <summary>
        /// Requires TemperatureMap to be set, because its size and pixels build the heatmap sprite.
        /// Each call destroys the previous heatmap sprite and its alpha-free texture, creates a
        /// fresh pair, and sends both sprites to listeners.
        /// </summary>
        public void InvokeTemperatureMapUpdatedEvent()
        {
            if (_temperatureMapSprite != null)
            {
                Destroy(_temperatureMapSprite.texture);
                Destroy(_temperatureMapSprite);
            }
            Sprite heatmapSprite = _temperatureMapSprite = Sprite.Create(RemoveAlpha(_temperatureMap), new Rect(0, 0, _temperatureMap.width, _temperatureMap.height), Vector2.zero);
            if (_temperatureMapLegend == null)
            {
            // With no legend assigned, a new 50 by 200 texture is created and kept, so later calls
            // reuse it.
            _temperatureMapLegend = new Texture2D(50, 200);
            }
            // A pivot of Vector2.zero places each sprite's origin at its bottom-left corner.
            Sprite legendSprite = Sprite.Create(_temperatureMapLegend, new Rect(0, 0, _temperatureMapLegend.width, _temperatureMapLegend.height), Vector2.zero);
            OnTemperatureMapUpdated?.Invoke(heatmapSprite, legendSprite);
        }
        /// <summary>
        /// Copies every pixel into a new RGB24 texture without mipmaps, which drops the alpha
        /// channel. GetPixels requires the source texture to be readable, and Apply uploads the
        /// copied pixels.
        /// </summary>
        private Texture2D RemoveAlpha(Texture2D texture2D)
        {
            
            Texture2D noAlpha = new(texture2D.width, texture2D.height, TextureFormat.RGB24, false);
            noAlpha.SetPixels(texture2D.GetPixels());
            noAlpha.Apply();
            return noAlpha;
        }

        public float[] GetBiologicalDiversityArray()
        {
            return _biologicalDiversity;
        }

        public float[,] GetSocialBenefitsArray()
        {
            return _socialBenefits;
        }
        /// <summary>
        /// Replaces any earlier snapshot with a new one whose values are all zero and whose map is
        /// null; its values must be set separately through StartingData.
        /// </summary>
        public void SetupStartingData()
        {
            _startingData = new StartingSimulationData();
        }
    }
}
