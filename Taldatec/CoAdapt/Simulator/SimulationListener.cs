/*
 * Keeps the live environmental metrics in SimulationData in step with map edits. Awake subscribes
 * to MapData. Element changes arrive through OnDataUpdated and are folded into running totals for
 * oxygen, CO2, energy, water, biodiversity, social benefits and maintenance. Single-cell changes
 * arrive through OnSquareUpdated and recolour one pixel of the temperature texture. Each pixel's
 * alpha holds the cell's normalised temperature, and its RGB holds a gradient colour for display.
 * Texture uploads are deferred to the end of the frame and then trigger an average-temperature
 * recalculation and the map-updated event. InitializeParameters creates that texture, and
 * SetupStartingValues snapshots the current values as the starting state.
 */
using Taldatec.CoAdapt.Data;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;

using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;
using Vector2Int = UnityEngine.Vector2Int;
using Vector3 = UnityEngine.Vector3;

namespace Taldatec.CoAdapt.Simulator
{
    public class SimulationListener : MonoBehaviour
    {
        [SerializeField] private MapData _mapData;
        [SerializeField] private WeightConversionData _weightConversionData;
        [SerializeField] private SimulationData _simulationData;
        [SerializeField] private CalculationDataHolder _calculationDataHolder;
        [SerializeField] private WaterInterceptionCalculator _waterInterceptionCalculator;
        [SerializeField] private Gradient _temperatureColorGradient;

        /// <summary>
        /// Non-null while an end-of-frame apply is pending. The coroutine clears it itself, which
        /// lets UpdateMapOnEndOfFrame keep at most one scheduled at a time.
        /// </summary>
        private Coroutine _temperatureApplyCoroutine;
        /// <summary>
        /// Shift applied to display colour and to the average, but never written into pixel alpha,
        /// so it can change without altering the stored per-cell values.
        /// </summary>
        private float _averageTemperatureModifier;

        private void Awake()
        {
            _mapData.OnDataUpdated += MapData_OnDataUpdated;
            _mapData.OnSquareUpdated += MapData_OnSquareUpdated;
            // The legend depends only on the gradient, so it is built once here.
            _simulationData.TemperatureMapLegend = GenerateTemperatureMapLegend();
        }

        // this is a bit hardcoded but okayish
        public void SetupStartingValues()
        {
            _simulationData.SetupStartingData();
            // Copies each current value into the snapshot that SetupStartingData prepares, so it
            // should run once the metrics reflect the initial map.
            _simulationData.StartingData.AverageTemperature = _simulationData.AverageTemperature;
            // Texture2D is a reference type, so this stores the same texture object rather than a
            // copy of its pixels.
            _simulationData.StartingData.TemperatureMap = _simulationData.TemperatureMap;
            _simulationData.StartingData.OxygenProduction = _simulationData.OxygenProduction;
            _simulationData.StartingData.EnergyConsumption = _simulationData.EnergyConsumption;
            _simulationData.StartingData.CarbonDioxideAbsorbtion = _simulationData.CarbonDioxideAbsorbtion;
            _simulationData.StartingData.BiologicalDiversityAverage = _simulationData.BiologicalDiversityAverage;
            _simulationData.StartingData.MaintanceCosts = _simulationData.MaintanceCosts;
            _simulationData.StartingData.SocialBenefitsAverage = _simulationData.SocialBenefitsAverage;
            _simulationData.StartingData.WaterInterception = _simulationData.WaterInterception;
        }

        public void InitializeParameters()
        {
            // A new texture at the baseline average replaces any previous one. The average is
            // recomputed from it before listeners are notified.
            _simulationData.TemperatureMap = GenerateBlankTemperatureMap();
            CalculateAverageTemperature();
            _simulationData.InvokeTemperatureMapUpdatedEvent();
        }

        public void SetEnergyCostModifier(float value)
        {
            _simulationData.EnergyConsumptionModifier = value;
            // Assigning the property to itself runs its getter and setter once more, right after
            // the modifier changes; the two cost setters below do the same.
            _simulationData.EnergyConsumption = _simulationData.EnergyConsumption;
        }
        public void SetCostsModifier(float value)
        {
            _simulationData.CostsModifier = value;
            _simulationData.MaintanceCosts = _simulationData.MaintanceCosts;
        }
        public void SetCostsMultiplier(float value)
        {
            _simulationData.CostsMultiplier = value;
            _simulationData.MaintanceCosts = _simulationData.MaintanceCosts;
        }
        public void SetTemperatureModifier(float modifier)
        {
            // Only stored here. TemperatureToColor and CalculateAverageTemperature pick it up the
            // next time they run.
            _averageTemperatureModifier = modifier;
        }
        public void LoadTemperatureFromAlpha(Texture2D tex)
        {
            // GetPixels needs a CPU-readable texture. Each alpha is read as a 0–1 temperature and
            // kept, while RGB is replaced by the gradient colour at that alpha.
            var colors = tex.GetPixels();

            for (int i = 0;i < colors.Length; i++)
            {
                float alpha = colors[i].a;
                colors[i] = _temperatureColorGradient.Evaluate(colors[i].a);
                colors[i].a = alpha;
            }

            tex.SetPixels(colors);
            // Apply uploads the changed pixels to the GPU; without it the recolouring would not be
            // shown.
            tex.Apply();
          
        }
        private void MapData_OnSquareUpdated(Vector2Int square, ElementData[] elementDatas)
        {
            // The cell's own elements are joined by the area elements found beneath it, so large
            // areas also affect its temperature.
            ExtendElementsWithAreasUnder(square, ref elementDatas);
            GetSortedTemperatures(elementDatas, out float[] temperatures);
            // Only this pixel changes now; the upload and the average recalculation are deferred.
            _simulationData.TemperatureMap.SetPixel(square.x, square.y, TemperatureToColor(GetTemperatureSum(temperatures)));
            UpdateMapOnEndOfFrame();
        }

        /// <summary>
        /// quantityDifference is signed and each handler multiplies it in, so a negative value
        /// takes the element's contribution back out of the totals.
        /// </summary>
        private void MapData_OnDataUpdated(ElementData data, float quantityDifference)
        {
            HandleOxygenProduction(data, quantityDifference);
            HandleCarbonDioxideAbsorbtion(data, quantityDifference);
            HandleEnergyProduction(data, quantityDifference);
            HandleWaterInterception(data, quantityDifference);
            HandleBiologicalDiversity(data, quantityDifference);
            HandleSocialBenefits(data, quantityDifference);
            HandleMaintenaceCosts(data, quantityDifference);
        }

        private void HandleOxygenProduction(ElementData data, float difference)
        {
            if (!data.HasOxygenProduction)
            {
                return;
            }
            // A non-zero explicit value takes precedence; otherwise the weight is converted
            // through WeightConversionData. Either amount is scaled by the quantity change, and
            // the CO2 handler follows the same rule.
            if (data.OxygenProduction != 0)
            {
                _simulationData.OxygenProduction += data.OxygenProduction * difference;
                return;
            }
            _simulationData.OxygenProduction += _weightConversionData.ConvertOxygen(data.OxygenProductionWeight) * difference;
        }

        private void HandleCarbonDioxideAbsorbtion(ElementData data, float difference)
        {
            if (!data.HasCarbonDioxideAbsorbtion)
            {
                return;
            }
            if (data.CarbonDioxideAbsorbtion != 0)
            {
                _simulationData.CarbonDioxideAbsorbtion += data.CarbonDioxideAbsorbtion * difference;
                return;
            }
           _simulationData.CarbonDioxideAbsorbtion += _weightConversionData.ConvertCO2(data.CarbonDioxideAbsorbtionWeight) * difference;
        }

        private void HandleEnergyProduction(ElementData data, float difference)
        {
            if (data.EnergyConsumption == 0)
            {
                return;
            }
            _simulationData.EnergyConsumption += data.EnergyConsumption * difference;
        }

        private void HandleWaterInterception(ElementData data, float difference)
        {
            if (!data.HasWaterInterception)
            {
                return;
            }

            // The total is rebuilt from the calculator on every relevant change rather than
            // adjusted by difference, which this method does not use.
            _simulationData.WaterInterception = _waterInterceptionCalculator.CalculateGreenRoofs(false) + _waterInterceptionCalculator.CalculateGreenRoofs(true) + _waterInterceptionCalculator.CalculateInfiltrationBasin() + _waterInterceptionCalculator.CalculateSoakingWell() + _waterInterceptionCalculator.CalculateWaterBarrels() + _waterInterceptionCalculator.CalculateAbsorbtoinDirchAndGardens(ID.AbsorbtionDichAndGardenWithAbsorbtion) + _waterInterceptionCalculator.CalculateAbsorbtoinDirchAndGardens(ID.AbsorbtionDichAndGardenWithOutAbsorbtion);          
        }

        private void HandleBiologicalDiversity(ElementData data, float difference)
        {
            if (data.BiologicalDiversityModifier == 0)
            {
                return;
            }
            // The modifier serves twice: minus one, it is the 0-based diversity level, and it is
            // also the amount added per unit. For example, modifier 3 with difference 2 adds 6 at
            // level index 2.
            _simulationData.SetBiologicalDiveristy(data.BiologicalDiversityModifier - 1, _simulationData.GetBiologicalDiversity(data.BiologicalDiversityModifier - 1) + (difference * data.BiologicalDiversityModifier));
            _simulationData.BiologicalDiversityAverage = CalculateAverageDiveristy();
        }

        private void HandleSocialBenefits(ElementData data, float difference)
        {
            if (!data.HasSocialBenefits)
            {
                return;
            }
            // Each of the five benefit slots holds a 1-based level, and a level of zero or below
            // leaves that category alone. Otherwise, the category's entry at that level grows by
            // difference × level.
            if (data.SocialBenefits1 > 0)
            {
                _simulationData.SetSocialBenefits(0, data.SocialBenefits1 - 1, _simulationData.GetSocialBenefits(0, data.SocialBenefits1 - 1) + (difference * data.SocialBenefits1));
            }
            if (data.SocialBenefits2 > 0)
            {
                _simulationData.SetSocialBenefits(1, data.SocialBenefits2 - 1, _simulationData.GetSocialBenefits(1, data.SocialBenefits2 - 1) + (difference * data.SocialBenefits2));
            }
            if (data.SocialBenefits3 > 0)
            {
                _simulationData.SetSocialBenefits(2, data.SocialBenefits3 - 1, _simulationData.GetSocialBenefits(2, data.SocialBenefits3 - 1) + (difference * data.SocialBenefits3));
            }
            if (data.SocialBenefits4 > 0)
            {
                _simulationData.SetSocialBenefits(3, data.SocialBenefits4 - 1, _simulationData.GetSocialBenefits(3, data.SocialBenefits4 - 1) + (difference * data.SocialBenefits4));
            }
            if (data.SocialBenefits5 > 0)
            {
                _simulationData.SetSocialBenefits(4, data.SocialBenefits5 - 1, _simulationData.GetSocialBenefits(4, data.SocialBenefits5 - 1) + (difference * data.SocialBenefits5));
            }
            _simulationData.SocialBenefitsAverage = CalculateAverageBenefits();
        }

        private void HandleMaintenaceCosts(ElementData data,float difference)
        {
            if (data.MaintanceCost == 0)
            {
                return;
            }
            _simulationData.MaintanceCosts += data.MaintanceCost * difference;
        }
        private float CalculateAverageBenefits()
        {
            float totalValue = 0;
            float totalCount = 0;
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    // Level-weighted mean over all 25 category-level entries. Stored values 4 at
                    // level index 0 and 6 at index 2 give (4 + 18) / 10 = 2.2. When every entry is
                    // zero, the method returns 0 instead of dividing.
                    totalValue += ((j + 1) * _simulationData.GetSocialBenefits(i, j));
                    totalCount += _simulationData.GetSocialBenefits(i, j) ;
                    
                }
            }
            return totalCount == 0 ? 0 : totalValue / totalCount;
        }
        private float CalculateAverageDiveristy()
        {
            float totalValue = 0;
            float totalCount = 0;
            for (int j = 0; j < _simulationData.BiologicalDiveristyLength; j++)
            {
                // Same level weighting over however many diversity levels SimulationData reports.
                totalValue += ((j + 1) * _simulationData.GetBiologicalDiversity(j));
                totalCount += _simulationData.GetBiologicalDiversity(j);
            }
            return totalCount == 0 ? 0 : totalValue / totalCount;
        }
        // Executing a coroutine that will set the final color to the texture at the end of frame to improve efficency
        private void UpdateMapOnEndOfFrame()
        {
            // A pending coroutine applies every SetPixel made before the frame ends, so further
            // calls in the same frame need nothing more.
            if (_temperatureApplyCoroutine != null)
            {
                return;
            }
            _temperatureApplyCoroutine = StartCoroutine(ApplyTextureChangeCoroutine());
        }

        private Texture2D GenerateBlankTemperatureMap()
        {
            // One pixel per cell, rounded up: a 101-unit world with 2-unit cells gives 51 pixels.
            Texture2D output = new Texture2D(Mathf.CeilToInt(_mapData.WorldSize.x / _mapData.CellSize), Mathf.CeilToInt(_mapData.WorldSize.y / _mapData.CellSize));

            for (int i = 0; i < output.width; i++)
            {
                for (int j = 0; j < output.height; j++)
                {
                    // Every pixel starts at the baseline average temperature.
                    output.SetPixel(i, j, TemperatureToColor(_calculationDataHolder.AverageTemperature));
                }
            }
            output.Apply();
            return output;
        }
        private Texture2D GenerateTemperatureMapLegend()
        {
            Texture2D output = new Texture2D(50, 200);
            for (int i = 0; i < output.width; i++)
            {
                for (int j = 0; j < output.height; j++)
                {
                    // Rows run bottom to top through gradient positions 0 to 199/200.
                    output.SetPixel(i, j, _temperatureColorGradient.Evaluate((float)j/output.height));
                }
            }
            output.Apply();
            return output;
        }
        private void ExtendElementsWithAreasUnder(Vector2Int square, ref ElementData[] elements)
        {
            // The box is centred on the cell at height 50 and reaches 100 up and down. Its
            // half-width is 0.005 short of half a cell, so colliders that only touch the cell
            // border are not picked up. With cell size 2, square (3,4) gives centre (7, 50, 9).
            Collider[] collidersUnderBase = Physics.OverlapBox(new Vector3((square.x + 0.5f) * _mapData.CellSize, 50, (square.y + 0.5f) * _mapData.CellSize), new Vector3(_mapData.CellSize / 2 - 0.005f, 100, _mapData.CellSize / 2 - 0.005f), Quaternion.identity, ((int)MapEditor.LayerMaskBase.TemperatureGridMask));
            // A null element array is treated as empty.
            var output = elements != null ? new System.Collections.Generic.List<ElementData>(elements) : new System.Collections.Generic.List<ElementData>(); 
            foreach (Collider collider in collidersUnderBase)
            {
                if (collider.TryGetComponent<Data.MapElements.AreaElement>(out Data.MapElements.AreaElement element))
                {
                    ElementData data = element.Data;

                    // Skips areas already in the list, so each area counts once per cell.
                    if (!output.Contains(data))
                    {
                        output.Add(data);
                    }
                }
            }
            elements = output.ToArray();

        }

        private void GetSortedTemperatures(ElementData[] elementDatas, out float[] temperatures)
        {
            // Elements without a temperature modifier keep the default 0.
            temperatures = new float[elementDatas.Length];
            for (int i = 0; i < elementDatas.Length; i++)
            {
                if (elementDatas[i].HasTemperatureModifier)
                {
                    if (elementDatas[i].TemperatatureModifier != 0)
                    {
                        temperatures[i] = elementDatas[i].TemperatatureModifier;
                        continue;
                    }
                    temperatures[i] = _weightConversionData.ConvertTemperature(elementDatas[i].TemperatureModifierWeight);
                }
            }
            // Sorting and then reversing gives descending order, which GetTemperatureSum relies
            // on: positives first, then zeros, then negatives of growing magnitude.
            Array.Sort(temperatures);
            Array.Reverse(temperatures);
        }
        private float GetTemperatureSum(float[] temperatures)
        {
            var output = 0f;
            // Non-negative entries are summed, each damped by every larger entry before it: a
            // factor above 1 divides and one at or below 1 multiplies. For [3, 0.5, −2], the
            // positive pass gives 3 + 0.5 / 3 ≈ 3.17. The negative pass then subtracts 2, leaving
            // 1.17 above the average.
            int firstNegativeIndex = Array.FindIndex(temperatures,temp => temp < 0);
            if (firstNegativeIndex == -1)
            {
                firstNegativeIndex = temperatures.Length;
            }
            for (int i = 0; i < firstNegativeIndex; i++)
            {
                var currentValue = temperatures[i];
                for (int j = 0; j < i; j++)
                {
                    if (temperatures[j] > 1)
                    {
                        currentValue /= temperatures[j];
                        continue;
                    }
                    currentValue *= temperatures[j];
                }
                output += currentValue;
            }
            for (int i = firstNegativeIndex; i < temperatures.Length; i++)
            {
                var currentValue = temperatures[i];
                // Each negative is damped by the larger-magnitude negatives after it, mirroring
                // the positive pass. For example, [−0.5, −3] subtracts 0.5 / 3 ≈ 0.17 and then 3.
                for (int j = i + 1; j < temperatures.Length; j++)
                {
                    if (temperatures[j] < -1)
                    {
                        currentValue /= temperatures[j];
                        continue;
                    }
                    currentValue *= temperatures[j];
                }
                output -= Mathf.Abs(currentValue);
            }
            return output + _calculationDataHolder.AverageTemperature;
        }

        private Color TemperatureToColor(float temperature)
        {
            // The gradient position includes the display modifier but the alpha does not. This way
            // alpha keeps the unshifted 0–1 temperature that CalculateAverageTemperature and
            // UpdateTemperature read back. With minimum 10, range 20 and temperature 15, alpha is
            // 0.25.
            Color output = _temperatureColorGradient.Evaluate((temperature + _averageTemperatureModifier - _calculationDataHolder.MinimumTemperature) / _calculationDataHolder.TemperatureRange);
            output.a = (temperature - _calculationDataHolder.MinimumTemperature)/ _calculationDataHolder.TemperatureRange;
            return output;
        }
        private void CalculateAverageTemperature()
        {
            var totalTemperatureValue = 0f;
            for (int i = 0; i < _simulationData.TemperatureMap.width; i++)
            {
                for (int j = 0; j < _simulationData.TemperatureMap.height; j++)
                {
                    // Reads only alpha, the normalised temperature; the RGB display colour is
                    // ignored.
                    totalTemperatureValue += _simulationData.TemperatureMap.GetPixel(i, j).a;
                }
            }
            totalTemperatureValue /= _simulationData.TemperatureMap.height * _simulationData.TemperatureMap.width;
            // The mean alpha is mapped back to degrees and the modifier added: mean 0.5, range 20,
            // minimum 10 and modifier 1 give 21.
            _simulationData.AverageTemperature = (totalTemperatureValue* _calculationDataHolder.TemperatureRange) + _calculationDataHolder.MinimumTemperature + _averageTemperatureModifier;
        }
        // Applying the changes at the end of the frame to avoid lag and improve performance
        private IEnumerator ApplyTextureChangeCoroutine()
        {
            // Waiting for the end of the frame lets every SetPixel from this frame land before one
            // Apply uploads them together.
            yield return new WaitForEndOfFrame();
            _simulationData.TemperatureMap.Apply();
            CalculateAverageTemperature();
            _simulationData.InvokeTemperatureMapUpdatedEvent();
            // Clearing the handle lets the next square update schedule a new apply.
            _temperatureApplyCoroutine = null;
        }
        public void UpdateTemperature(float modifier)
        {
            _averageTemperatureModifier = modifier;
            Color[] colors = _simulationData.TemperatureMap.GetPixels();
            // Each pixel's new colour depends only on its own alpha, and k visits every entry of
            // the flat array once, so the i/j walk order does not change the result.
            for (int i = 0,k = 0; i < _simulationData.TemperatureMap.width; i++)
            {
                for (int j = 0; j < _simulationData.TemperatureMap.height; j++,k++)
                {
                    float temperatureValue = colors[k].a;
                    float temperature = temperatureValue * _calculationDataHolder.TemperatureRange + _calculationDataHolder.MinimumTemperature + modifier;
                    // Adding modifier to the degrees and then subtracting the minimum gives the
                    // same gradient position as TemperatureToColor. The alpha is written back
                    // unchanged.
                    var temperatureColor = _temperatureColorGradient.Evaluate((temperature - _calculationDataHolder.MinimumTemperature) / _calculationDataHolder.TemperatureRange);
                    colors[k] = temperatureColor;
                    colors[k].a = temperatureValue;
                }
            }
            _simulationData.TemperatureMap.SetPixels(colors);

            // Started directly rather than through UpdateMapOnEndOfFrame, so it runs even when
            // another apply is already pending.
            StartCoroutine(ApplyTextureChangeCoroutine());

        }

    }
}
