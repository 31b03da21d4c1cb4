/*
 * Asset holding the multipliers that turn building area and plain area into starting money and
 * into periodic income. The values are set in the inspector and exposed read-only.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Simulator
{
    /// <summary>
    /// Adds a menu entry so instances of this asset can be created from the editor.
    /// </summary>
    [CreateAssetMenu(fileName = "GeneralDataCalculationValues", menuName = "ScriptableObjects/General Data Calculation values")]
    public class GeneralDataCalculationData : ScriptableObject
    {
        [SerializeField] private float _basicStartingAreaMultiplier;
        public float StartingAreaMultiplier => _basicStartingAreaMultiplier;
        [SerializeField] private float _basicStartingBuildingMultiplier;
        public float StartingBuildingMultiplier => _basicStartingBuildingMultiplier;
        [SerializeField] private float _basicMonthlyAreaMultiplier;
        public float AnnualAreaMultiplier => _basicMonthlyAreaMultiplier;
        [SerializeField] private float _basicMonthlyBuildingMultiplier;
        public float AnnualBuildingMultiplier => _basicMonthlyBuildingMultiplier;

    }
}
