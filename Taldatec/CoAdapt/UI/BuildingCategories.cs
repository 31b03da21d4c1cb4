/*
 * Asset holding the building category tree that BuildingGroupSelector reads through List.
 */
using UnityEngine;


namespace Taldatec.CoAdapt.UI
{
    [CreateAssetMenu(fileName = "Building Categories", menuName = "ScriptableObjects/UI/Building categories")]
    public class BuildingCategories : ScriptableObject
    {
        [SerializeField] private BuildingGroupSelector.Category[] _categories;
        public BuildingGroupSelector.Category[] List => _categories;
    }
}
