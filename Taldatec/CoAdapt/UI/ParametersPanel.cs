/*
 * Shows the simulation's eight environmental parameters as sliders and keeps them in step with
 * SimulationData events. Some events supply current values; others supply min/max ranges that set
 * each slider up against its starting value. The panel also previews how a building would change
 * those parameters. Selecting an element to place shows positive change icons, hovering an element
 * with the demolish tool shows negated ones, and switching to the selection, merging or cutting
 * tool clears them. A pair of show/hide buttons slides the container and tweens the grid cell
 * height to expand or collapse extra detail per slider, while temperature map updates fill in the
 * heatmap and its legend.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using Taldatec.CoAdapt.Logger;
using TMPro;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class ParametersPanel : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private SimulationData _simulationData;
        [SerializeField] private BuildingGroupSelector _buildingGroupSelector;
        [SerializeField] private DemolishTool _demolishTool;
        [SerializeField] private ToolSelector _toolSelector;


        [Header("Sliders")]
        [SerializeField] private ParameterSlider _temperatureSlider;
        [SerializeField] private ParameterSlider _oxygenSlider;
        [SerializeField] private ParameterSlider _carbonDioxideSlider;
        [SerializeField] private ParameterSlider _powerIntakeSlider;
        [SerializeField] private ParameterSlider _waterInterceptionSlider;
        [SerializeField] private ParameterSlider _biologicalDiversitySlider;
        [SerializeField] private SocialBenefitsSlider _socialBenefitsSlider;
        [SerializeField] private ParameterSlider _maintanceCostsSlider;

        [Header("Extended window")]
        [SerializeField] private Button _showButton;
        [SerializeField] private Button _hideButton;
        [SerializeField] private Image _temperatureMap;
        [SerializeField] private Image _temperatureMapLegend;
        [SerializeField] private TextMeshProUGUI _temperatureMapLegendMax;
        [SerializeField] private TextMeshProUGUI _temperatureMapLegendMin;
        [SerializeField] private RectTransform _containerRectTransform;
        [SerializeField] private GridLayoutGroup _parametersGridLayoutGroup;
        /// <summary>
        /// Anchored Y of the container and grid cell height, captured in Awake so HideMoreInfo can
        /// tween back to the collapsed layout.
        /// </summary>
        private float _startYPos;
        private float _startGridHeight;

        private void Awake()
        {
            _showButton.onClick.AddListener(ShowMoreInfo);
            _hideButton.onClick.AddListener(HideMoreInfo);
           
            _simulationData.OnTemperatureUpdated += SetTemperature;
            _simulationData.OnWaterIntersectionUpdated += SetWaterInterception;
            _simulationData.OnSocialBenefitsAverageUpdated += SetSocialBenefits;
            _simulationData.OnOxygenProductionUpdated += SetOxygen;
            _simulationData.OnMaintenaceCostsUpdated += SetMaintanceCosts;
            _simulationData.OnEnergyConsumptionUpdated += SetPowerIntake;
            _simulationData.OncarbonDioxideAbsorbtionUpdated += SetCarbonDioxide;
            _simulationData.OnBiologicalDiversityUpdated += SetBiologigalDiversity;

            _simulationData.OnTemperatureMapUpdated += SetTemperatureMap;
            // The temperature range goes through a coroutine, so its Setup runs one second after
            // the event instead of at once; the lambda is needed because an IEnumerator only runs
            // when passed to StartCoroutine.
            _simulationData.OnTemperatureUpdatedMinMax += (min, max) => StartCoroutine(SetTemperatureMinMax(min, max));
            _simulationData.OnOxygenProductionUpdatedMinMax += SetOxygenMinMax;
            _simulationData.OncarbonDioxideAbsorbtionUpdatedMinMax += SetCO2AbsorbtionMinMax;
            _simulationData.OnWaterIntersectionUpdatedMinMax += SetWaterIntersectoinMinMax;
            _simulationData.OnSocialBenefitsAverageUpdatedMinMax += SetSocialBenefitsMinMax;
            _simulationData.OnMaintenaceCostsUpdatedMinMax += SetMaintanceCostsMinMax;
            _simulationData.OnBiologicalDiversityUpdatedMinMax += SetBiologicalDiversityMinMax;
            _simulationData.OnEnergyConsumptionUpdatedMinMax += SetPowerIntakeMinMax;

            _buildingGroupSelector.OnElementSelected += buildingGroupSelector_OnElementSelected;
            _demolishTool.OnElementHovered += demolishTool_OnElementHovered;
            _toolSelector.OnToolChanged += toolSelector_OnToolChanged;

            // Read here, before any show/hide tween has moved anything, so both values describe
            // the layout as authored.
            _startYPos = _containerRectTransform.anchoredPosition.y;
            _startGridHeight = _parametersGridLayoutGroup.cellSize.y;
        }

        /// <summary>
        /// Value handlers forward the latest figure to their slider; temperature, power intake and
        /// maintenance costs pass true as the second argument here and in their Setup calls, the
        /// other sliders false.
        /// </summary>
        private void SetTemperature(float value)
        {
            _temperatureSlider.UpdateSliders(value, true);
        }

        private void SetCarbonDioxide(float value)
        {
            _carbonDioxideSlider.UpdateSliders(value, false);
        }

        private void SetOxygen(float value)
        {
            _oxygenSlider.UpdateSliders(value, false);
        }

        private void SetPowerIntake(float value)
        {
            _powerIntakeSlider.UpdateSliders(value, true);
        }

        private void SetWaterInterception(float value)
        {
            _waterInterceptionSlider.UpdateSliders(value, false);
        }

        private void SetSocialBenefits(float value)
        {
            _socialBenefitsSlider.UpdateSliders(value, false);
            // The per-category breakdown is read from SimulationData at the moment the average
            // changes, so both parts of the slider refresh together.
            _socialBenefitsSlider.SetCategoriesAverage(_simulationData.GetSocialBenefitsCategories());

        }

        private void SetMaintanceCosts(float value)
        {
            _maintanceCostsSlider.UpdateSliders(value, true);

        }

        private void SetBiologigalDiversity(float value)
        {
            _biologicalDiversitySlider.UpdateSliders(value, false);

        }

        /// <summary>
        /// Swaps in the new heatmap and legend sprites and labels the legend's ends with the
        /// average temperature extremas at two decimals. The unit comes from a localization key
        /// ending in the current localization's name; a maximum of 23.456 shows as "23.46" followed
        /// by that unit.
        /// </summary>
        private void SetTemperatureMap(Sprite heatmap, Sprite legend)
        {
            _temperatureMap.sprite = heatmap;
            _temperatureMapLegend.sprite = legend;
            var unit = LocalizationManagerScript.GetFieldValue("game.parameters.temperature.Unit." + LocalizationManagerScript.Instance.CurrentLocalization.ToString());
            _temperatureMapLegendMax.text = string.Format("{0:F2} {1}", 
                _simulationData.AverageTemperatureExtremas.Maximum, unit);
            _temperatureMapLegendMin.text = string.Format("{0:F2} {1}",
                _simulationData.AverageTemperatureExtremas.Minimum, unit);
        }

        /// <summary>
        /// Range handlers configure a slider with the new min and max plus the matching
        /// StartingData value, so each slider is set against the simulation's initial state.
        /// </summary>
        private void SetBiologicalDiversityMinMax(float min, float max)
        {
            _biologicalDiversitySlider.Setup(min, max, _simulationData.StartingData.BiologicalDiversityAverage, false);
        }

        private void SetMaintanceCostsMinMax(float min, float max)
        {
            _maintanceCostsSlider.Setup(min, max, _simulationData.StartingData.MaintanceCosts, true);
        }

        private void SetSocialBenefitsMinMax(float min, float max)
        {
            _socialBenefitsSlider.Setup(min, max, _simulationData.StartingData.SocialBenefitsAverage, false);
        }

        private void SetWaterIntersectoinMinMax(float min, float max)
        {
            _waterInterceptionSlider.Setup(min, max, _simulationData.StartingData.WaterInterception, false);
        }

        private void SetCO2AbsorbtionMinMax(float min, float max)
        {
            _carbonDioxideSlider.Setup(min, max, _simulationData.StartingData.CarbonDioxideAbsorbtion, false);
        }

        private void SetOxygenMinMax(float min, float max)
        {
            _oxygenSlider.Setup(min, max, _simulationData.StartingData.OxygenProduction, false);
        }

        /// <summary>
        /// Because of the one-second wait, a temperature range raised in the same frame as the
        /// other ranges is applied after theirs.
        /// </summary>
        private IEnumerator SetTemperatureMinMax(float min, float max)
        {
            yield return new WaitForSeconds(1);
            _temperatureSlider.Setup(min, max, _simulationData.StartingData.AverageTemperature, true);
        }

        private void SetPowerIntakeMinMax(float min, float max)
        {
            _powerIntakeSlider.Setup(min, max, _simulationData.StartingData.EnergyConsumption, true);
        }

        #region Panel on/off methods
        /// <summary>
        /// Slides the container to world Y 0 over one second and swaps which toggle button is
        /// visible. It then asks each slider to show its extra info and tweens the grid cell height
        /// to 80 so the rows have room for it.
        /// </summary>
        private void ShowMoreInfo()
        {
            _containerRectTransform.DOMoveY(0, 1f);
            _hideButton.gameObject.SetActive(true);
            _showButton.gameObject.SetActive(false);

            _temperatureSlider.SetupAndShowAdditionalInfo();
            _oxygenSlider.SetupAndShowAdditionalInfo();
            _carbonDioxideSlider.SetupAndShowAdditionalInfo();
            _powerIntakeSlider.SetupAndShowAdditionalInfo();
            _waterInterceptionSlider.SetupAndShowAdditionalInfo();
            _biologicalDiversitySlider.SetupAndShowAdditionalInfo();
            _socialBenefitsSlider.SetupAndShowAdditionalInfo();
            _maintanceCostsSlider.SetupAndShowAdditionalInfo();


            // Only the height changes; the current cell width is kept.
            Vector2 endValue = new Vector2(_parametersGridLayoutGroup.cellSize.x, 80);
            DOTween.To(() => _parametersGridLayoutGroup.cellSize, x => _parametersGridLayoutGroup.cellSize = x, endValue, 1f);
        }

        /// <summary>
        /// Reverses ShowMoreInfo using the anchored Y and cell height saved in Awake, both over one
        /// second.
        /// </summary>
        private void HideMoreInfo()
        {
            _containerRectTransform.DOAnchorPosY(_startYPos, 1f);
            _hideButton.gameObject.SetActive(false);
            _showButton.gameObject.SetActive(true);

            _temperatureSlider.HideAdditionalInfo();
            _oxygenSlider.HideAdditionalInfo();
            _carbonDioxideSlider.HideAdditionalInfo();
            _powerIntakeSlider.HideAdditionalInfo();
            _waterInterceptionSlider.HideAdditionalInfo();
            _biologicalDiversitySlider.HideAdditionalInfo();
            _socialBenefitsSlider.HideAdditionalInfo();
            _maintanceCostsSlider.HideAdditionalInfo();


            Vector2 endValue = new Vector2(_parametersGridLayoutGroup.cellSize.x, _startGridHeight);
            DOTween.To(() => _parametersGridLayoutGroup.cellSize, x => _parametersGridLayoutGroup.cellSize = x, endValue, 1f);
        }
        #endregion
        /// <summary>
        /// Feeds each slider the element's effect on its parameter, negated when remove is true;
        /// for a building with OxygenProduction 5, placing shows 5 and demolishing shows -5.
        /// </summary>
        private void SetChangeIcons(ElementData data, bool remove)
        {
            int multiply = remove ? -1 : 1;
            _temperatureSlider.SetChangeIcon(multiply * data.TemperatatureModifier);
            _oxygenSlider.SetChangeIcon(multiply * data.OxygenProduction);
            _carbonDioxideSlider.SetChangeIcon(multiply * data.CarbonDioxideAbsorbtion);
            _powerIntakeSlider.SetChangeIcon(multiply * data.EnergyConsumption);
            // Water interception and social benefits are flags rather than amounts, so these
            // sliders get only a sign: 1 or -1 when the flag is set, 0 otherwise.
            _waterInterceptionSlider.SetChangeIcon(data.HasWaterInterception ? multiply : 0);
            _biologicalDiversitySlider.SetChangeIcon(multiply * data.BiologicalDiversityModifier);
            _socialBenefitsSlider.SetChangeIcon(data.HasSocialBenefits ? multiply : 0);
            _maintanceCostsSlider.SetChangeIcon(multiply * data.MaintanceCost);
        }

        /// <summary>
        /// Passing zero to every slider clears the preview icons.
        /// </summary>
        private void ResetChangeIcons()
        {
            _temperatureSlider.SetChangeIcon(0);
            _oxygenSlider.SetChangeIcon(0);
            _carbonDioxideSlider.SetChangeIcon(0);
            _powerIntakeSlider.SetChangeIcon(0);
            _waterInterceptionSlider.SetChangeIcon(0);
            _biologicalDiversitySlider.SetChangeIcon(0);
            _socialBenefitsSlider.SetChangeIcon(0);
            _maintanceCostsSlider.SetChangeIcon(0);
        }

        /// <summary>
        /// The selector passes either SpawningData wrapping an ElementData or an ElementData
        /// itself. GetType equality matches only those exact types, so anything else, subclasses
        /// included, leaves the icons unchanged.
        /// </summary>
        private void buildingGroupSelector_OnElementSelected(object elementToPlace)
        {
            ElementData data = null;
            if (elementToPlace.GetType() == typeof(SpawningData))
                data = ((SpawningData)elementToPlace).data;
            else if (elementToPlace.GetType() == typeof(ElementData))
                data = ((ElementData)elementToPlace);
            else
                return;

            SetChangeIcons(data, false);
        }

        private void demolishTool_OnElementHovered(MapElement elementHovered)
        {
            // A null hover means the pointer is over no element, which clears the preview;
            // otherwise the hovered element's effect is shown as a removal.
            if (elementHovered == null)
            {
                ResetChangeIcons();
                return;
            }

            SetChangeIcons(elementHovered.Data, true);
        }

        private void toolSelector_OnToolChanged(Type toolType)
        {
            // Only these three tools clear the preview; switching to any other tool keeps the
            // icons until the next selection or hover replaces them.
            if (toolType == typeof(SelectionTool) || toolType == typeof(MergingTool) || toolType == typeof(CutingTool))
                ResetChangeIcons();
        }
    }
}
