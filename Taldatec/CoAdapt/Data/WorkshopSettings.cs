/*
 * Holds the settings of a workshop session and converts them to and from a comma-separated string
 * in this order: minutes, difficulty, wait flag, random events chance.
 */
using System;
using System.Globalization;

namespace Taldatec.CoAdapt.Data
{
    public class WorkshopSettings
    {
        public enum WorkshopDifficulty
        {
            Easy, Medium, Hard
        }

        public int GameTimeInMinutes;
        public WorkshopDifficulty Difficulty;
        public bool WaitForAllPlayersToStart;
        public float RandomEventsChance;

        public WorkshopSettings(string settings)
        {
            // Example: "30,Medium,True,0.25". Fewer than four parts throws, extra parts are
            // ignored, and the difficulty name must match its case exactly.
            string[] values = settings.Split(",");
            GameTimeInMinutes = int.Parse(values[0]);
            Difficulty = Enum.Parse<WorkshopDifficulty>(values[1]);
            WaitForAllPlayersToStart = bool.Parse(values[2]);
            // The invariant culture keeps the decimal separator a dot, matching ToString, so a
            // string written on one machine parses on another.
            RandomEventsChance = float.Parse(values[3], CultureInfo.InvariantCulture);
        }

        public WorkshopSettings(int gameTimeInMinutes, WorkshopDifficulty difficulty, bool waitForAllPlayersToStart, float randomEventsChance)
        {
            GameTimeInMinutes = gameTimeInMinutes;
            Difficulty = difficulty;
            WaitForAllPlayersToStart = waitForAllPlayersToStart;
            RandomEventsChance = randomEventsChance;
        }

        /// <returns>Game time in minutes, difficulty, wait for all players, random events chance</returns>
        public override string ToString()
        {
            // Difficulty is written by name and the flag as True or False; the string constructor
            // parses both back.
            return FormattableString.Invariant($"{GameTimeInMinutes},{Difficulty},{WaitForAllPlayersToStart},{RandomEventsChance}");
        }
    }
}
