/*
 * Holds a scenario's name, description, difficulty and length as plain public fields; the
 * constructor stores the values exactly as given, null strings included.
 */
namespace Taldatec.CoAdapt.Data
{
    public class Scenario
    {
        public enum ScenarioDifficulty
        {
            Easy,
            Medium,
            Hard
        }

        public enum ScenarioLength
        {
            Short,
            Medium,
            Long
        }

        public string Name;
        public ScenarioDifficulty Difficulty;
        public ScenarioLength Length;
        public string Description;

        public Scenario(string name, ScenarioDifficulty difficulty, ScenarioLength length, string description)
        {
            Name = name;
            Difficulty = difficulty;
            Length = length;
            Description = description;
        }
    }
}
