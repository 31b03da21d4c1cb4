/*
 * Builds a build-tool tooltip for an element type set through SetElement. It holds the localized
 * long name and description, a colored build-cost line, and lists of the parameters the element
 * improves and worsens. The text is rebuilt on every pointer enter in the current localization.
 * Hovering before an element is set only logs a warning.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.Localization_v2;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public class UITooltipTriggerBuild : UITooltipTrigger
    {
        private const string COST_TRANSLATION_KEY = "UI.toolTooltip.BuildCost";
        private const string POSITIVE_COLOR_HEX = "#2DA366";
        
        /// <summary>
        /// Null until SetElement runs; ShowTooltip checks it before any text is built.
        /// </summary>
        private ElementData _elementData;

        protected override void ShowTooltip()
        {
            if (_elementData == null)
            {
                Debug.LogWarning("Element data for tooltip not set");
                return;
            }

            UITooltip.Instance.ShowTooltipByText(MakeBuildTooltip());
        }
        
        /// <summary>
        /// The stored element is kept until the next call replaces it.
        /// </summary>
        public void SetElement(ElementData elementData)
        {
            _elementData = elementData;
        }

        private string MakeBuildTooltip()
        {
            string tooltip = "";
            // Keys are <TranslationKey>.LongName and .Description, each resolved for the current
            // locale by GetTranslatedString.
            tooltip += GetTranslatedString(_elementData.TranslationKey+".LongName") + "\n";
            tooltip += GetTranslatedString(_elementData.TranslationKey+".Description") + "\n";

            var costTranslated = GetTranslatedString(COST_TRANSLATION_KEY);

            // F2 prints two decimals, so a build cost of 1500 shows as 1500.00 followed by the zł
            // suffix.
            tooltip += $"<color={POSITIVE_COLOR_HEX}>{costTranslated}: {_elementData.BuildCost:F2} zł </color>\n";

            tooltip += ParametersChange();
            return tooltip;
        }

        /// <summary>
        /// Sorts each present parameter into a positive or a negative list in a fixed order:
        /// temperature, oxygen, CO2, energy, water, diversity, social benefits, cost. Each list
        /// starts with its localized header on its own line, then names joined by commas. The first
        /// flags keep a comma off the first entry and drop any list that got no entries.
        /// </summary>
        private string ParametersChange() {
            var positive = GetTranslatedString("UI.PositiveChange") + "\n";
            bool firstPositive = true;
            
            var negative = GetTranslatedString("UI.NegativeChange") + "\n";
            bool firstNegative = true;
            
            // Lower temperature counts as positive; a modifier of zero or above lands in the
            // negative list.
            if (_elementData.HasTemperatureModifier) {
                if (_elementData.TemperatatureModifier < 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.temperature.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.temperature.Name");
                }
            }
            
            if (_elementData.HasOxygenProduction) {
                // For oxygen, as in the CO2, water, diversity and social checks below, a value of
                // exactly zero is listed as negative.
                if (_elementData.OxygenProduction > 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.oxygen.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.oxygen.Name");
                }
            }
            
            if (_elementData.HasCarbonDioxideAbsorbtion) {
                if (_elementData.CarbonDioxideAbsorbtion > 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.co2.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.co2.Name");
                }
            }

            if (_elementData.HasPowerProduction) {
                // Energy counts as positive only when consumption is below zero; zero or above
                // goes to the negative list.
                if (_elementData.EnergyConsumption < 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.energy.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.energy.Name");
                }
            }
            
            if (_elementData.HasWaterInterception) {
                if (_elementData.WaterInterceptionIncrease > 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.water.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.water.Name");
                }
            }
            
            if (_elementData.HasBiologicalDiversity) {
                if (_elementData.BiologicalDiversityModifier > 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.diversity.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.diversity.Name");
                }
            }
            
            if (_elementData.HasSocialBenefits) {
                // Only SocialBenefits5 decides the sign of the social benefits entry.
                if (_elementData.SocialBenefits5 > 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.socialBenefits.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.socialBenefits.Name");
                }
            }
            
            // Cost has no Has flag: a zero maintenance cost is left out, a negative one is listed
            // as positive and a positive one as negative.
            if (_elementData.MaintanceCost != 0) {
                if (_elementData.MaintanceCost < 0) {
                    if (firstPositive) firstPositive = false;
                    else positive += ", ";
                    positive += GetTranslatedString("game.parameters.cost.Name");
                }
                else {
                    if (firstNegative) firstNegative = false;
                    else negative += ", ";
                    negative += GetTranslatedString("game.parameters.cost.Name");
                }
            }
            
            string result = "";
            // Example: temperature modifier -1 and oxygen production 3, with nothing else, give
            // the positive header line, then the localized temperature and oxygen names joined by
            // a comma, ending in a newline; the negative list is dropped.
            result += firstPositive ? "" : (positive + "\n");
            result += firstNegative ? "" : (negative + "\n");

            return result;
        }

        private string GetTranslatedString(string key)
        {
            // Resolves <key>.<locale>; the as cast yields null for non-string values, which string
            // concatenation treats as empty.
            return LocalizationManagerScript.GetFieldValue($"{key}.{LocalizationManagerScript.Instance.CurrentLocalization}") as string;
        }
        
    }
}
