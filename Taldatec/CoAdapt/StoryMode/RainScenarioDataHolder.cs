/*
 * Rain scenario settings, adding the rain and flood effect prefabs.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class RainScenarioDataHolder : ScenarioDataHolder
    {
        public GameObject rainObjectPrefab;
        public GameObject floodEffectPrefab;
    }
}
