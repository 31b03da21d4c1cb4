namespace Taldatec.CoAdapt.StoryMode
{
    /// <summary>
    /// The running values of a scenario, first taken from its holder: days between ticks, the first tick's delay,
    /// the effect's strength and how it grows each tick.
    /// </summary>
    public class ScenarioData
    {
        public float EffectMultiplier { get; set; }
        public float TickTime { get; set; }
        public float TickFrequencyMultiplier { get; set; }
        public float FirstTickDelay { get; set; }
        public float TickMultiplier { get; set; }

        /// <summary>The effect now applied (the multiplier already holds the next tick's step).</summary>
        public float CurrentEffect => EffectMultiplier / TickMultiplier;

        /// <summary>
        /// The values are copied, so ticks change them without touching the shared asset.
        /// </summary>
        public ScenarioData(ScenarioDataHolder holder)
        {
            EffectMultiplier = holder.EffectMultiplier;
            TickTime = holder.TickTime;
            TickFrequencyMultiplier = holder.TickFrequencyMultiplier;
            FirstTickDelay = holder.FirstTickDelay;
            TickMultiplier = holder.TickMultiplier;
        }
    }
}
