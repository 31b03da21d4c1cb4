using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    /// <summary>
    /// A scenario's settings (asset): its id, its length in days and the values its ticks start from.
    /// </summary>
    public class ScenarioDataHolder : ScriptableObject
    {
        public Scenario.ID ID;
        /// <summary>
        /// Scenario length on the game clock; the finish timer is started with it.
        /// </summary>
        public float _scenarioDuration;

        /// <summary>
        /// Multipliers default to 1, which leaves effect and interval unchanged.
        /// </summary>
        [SerializeField] private float _effectMultiplier = 1f;
        [SerializeField] private float _tickTime = 1f;
        [SerializeField] private float _tickFrequencyMultiplier = 1f;
        /// <summary>
        /// Days before the first tick; the start popup is scheduled two days earlier.
        /// </summary>
        [SerializeField] private float _firstTickDelay;
        [SerializeField] private float _tickMultiplier = 1f;

        public float EffectMultiplier => _effectMultiplier;
        public float TickTime => _tickTime;
        public float TickFrequencyMultiplier => _tickFrequencyMultiplier;
        public float FirstTickDelay => _firstTickDelay;
        public float TickMultiplier => _tickMultiplier;
    }
}
