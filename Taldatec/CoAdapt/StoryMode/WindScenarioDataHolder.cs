/*
 * Wind scenario settings, adding the wind object prefab.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class WindScenarioDataHolder : ScenarioDataHolder
    {
        public GameObject windObjectPrefab;
    }
}
