/*
 * Runs story-mode scenarios on the game clock and checks their effects: the messages they raise,
 * cost changes, broken trees, and their timing across pauses and a save and load. StartScenario
 * builds a square map, hands the controller a scenario asset, collects every scenario message into
 * a list, and steps until story mode is on. RunUntil then advances frames to a game day. Messages
 * are compared with localized popup texts looked up through Popup. StartOnPreparedMap and
 * SaveAndLoad are internal because SimulationTests uses them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Scenario = Taldatec.CoAdapt.StoryMode.Scenario;

namespace CoAdapt.Tests
{
    /// <summary>Story mode as "SampleScene 1" joins it: a scenario handed over as its asset runs on the game clock.</summary>
    public class StoryModeTests : OwnDataFolderTests
    {
        /// <summary>
        /// The prepared map file under the game root's config folder; SimulationTests reads it as
        /// well.
        /// </summary>
        internal static readonly string PreparedMap = Path.Combine(Application.GameRoot, "config", "PreparedMaps", "Lakowa.coadapt");

        private readonly DataAssets _assets = new DataAssets();

        /// <summary>
        /// The game scene on a square map; <paramref name="prepare"/> lays the map's elements first. The story controller
        /// gets the scenario's asset, as the menu hands it over, and starts it once the map has initialized.
        /// </summary>
        private static StoryModeController StartScenario(Scenario.ID id, int size, List<string> messages, Action<MapData> prepare = null)
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            MapData map = Object.FindObjectOfType<MapData>();
            // The map is size x size; the rain tests' cost check uses 40 x 40 = 1600 m2.
            map.WorldSize = new Vector2(size, size);
            new GameObject("Surface Solid") { layer = 8, tag = "Ground" };
            prepare?.Invoke(map);
            StoryModeController story = Object.FindObjectOfType<StoryModeController>();
            story.SetScenario(Scenes.Scenarios[(int)id]);
            // Hooked before initialization, so each scenario the controller loads sends its
            // messages into the list from the first one.
            story.OnScenarioLoaded += scenario => scenario.OnScenarioMessage += messages.Add;
            Object.FindObjectOfType<AreaInitializer>().FindAndInitialize();
            // At most 300 frames for story mode to turn on; the assert then checks that the
            // scenario run is the one asked for.
            for (int i = 0; i < 300 && !story.IsStoryMode; i++)
            {
                Engine.Step();
            }
            Assert.Equal(id, story.ScenarioId);
            return story;
        }

        /// <summary>The prepared map started as the new game panel starts it: a sandbox (none) or the scenario.</summary>
        internal static StoryModeController StartOnPreparedMap(Scenario.ID id)
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            StoryModeController story = Object.FindObjectOfType<StoryModeController>();
            // The none id means a sandbox, given to the controller as a null scenario.
            story.SetScenario(id == Scenario.ID.none ? null : Scenes.Scenarios[(int)id]);
            MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(PreparedMap);
            // Three frames for the prepared map to load.
            Engine.Step(3);
            return story;
        }

        /// <summary>Saves the game as the pause menu does and loads it in a fresh scene as the load panel does; returns its scenario.</summary>
        internal static Scenario SaveAndLoad()
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/tmp");
            File.WriteAllBytes(Application.persistentDataPath + "/tmp/map_preview.png", new Texture2D(8, 8).EncodeToPNG());
            SaveLoadTests.Save(saver => saver.SaveGameState());

            // The scene is reloaded, so the loaded game runs in fresh objects; callers must look
            // up the controller again.
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            Scenario loaded = null;
            // Hooked before loading, so the loaded scenario is captured; it stays null for a
            // sandbox save.
            Object.FindObjectOfType<StoryModeController>().OnScenarioLoaded += scenario => loaded = scenario;
            // Exactly one save file must exist, or Assert.Single fails the test.
            MapInitializer.Instance.FindLoaderAndLoad(Assert.Single(Object.FindObjectOfType<GameLoader>().GetGameSaveFiles()).File.FullName);
            return loaded;
        }

        /// <summary>Runs frames until the game day is reached or the clock stops.</summary>
        private static void RunUntil(StoryModeController story, float day)
        {
            // Stops at the day, when the clock is paused (as it is when a scenario ends), or after
            // 100000 frames.
            for (int i = 0; i < 100000 && story.CurrentTime < day && !story.IsTimePaused(); i++)
            {
                Engine.Step();
            }
        }

        /// <summary>
        /// The key is built as "UI.popups." + key + ".pl", so messages are compared with that
        /// localized text.
        /// </summary>
        private static string Popup(string key) => LocalizationManagerScript.GetFieldValue("UI.popups." + key + ".pl");

        [Theory]
        [InlineData(400f, true)]
        [InlineData(800f, false)]
        public void HeavyRainFloodsTheMapOnlyWhenWaterInterceptionIsBelowItsThreshold(float greenRoofArea, bool floods)
        {
            var messages = new List<string>();
            // 400 m2 of roofs drain onto the map; green roofs hold back part of the rain.
            StoryModeController story = StartScenario(Scenario.ID.rain, 40, messages, map => map.UpdateElementQuantity(_assets.Elements[ID.Roof], 400f));
            Object.FindObjectOfType<MapData>().UpdateElementQuantity(_assets.Elements[ID.greenRoofExtensive], greenRoofArea);
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            // The last check of a rain asks for 64 % of the interception the map should reach.
            Assert.Equal(floods, simulation.WaterInterception < simulation.WaterInterceptionExtremas.Maximum * 0.64f);

            // Up to day 4 only the scenario's opening popup has appeared.
            RunUntil(story, 4f);
            Assert.Equal(new[] { Popup("StartScenario[0]") }, messages);
            RunUntil(story, 11f);

            Assert.Contains(Popup("EndOfRain"), messages);
            Assert.Equal(floods, messages.Contains(Popup("Flooded")));
            Assert.Equal(!floods, messages.Contains(Popup("NotFlooded")));
            // A flood shows up as a cost modifier above zero; without one it stays at zero.
            Assert.Equal(floods, simulation.CostsModifier > 0f);
        }

        [Fact]
        public void HeavyRainChargesTheFloodCostAtEachFloodedCheckAndSaysFloodedOnce()
        {
            var messages = new List<string>();
            StoryModeController story = StartScenario(Scenario.ID.rain, 40, messages, map => map.UpdateElementQuantity(_assets.Elements[ID.Roof], 400f));
            Object.FindObjectOfType<MapData>().UpdateElementQuantity(_assets.Elements[ID.greenRoofExtensive], 300f);
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            // Check i (0..4) of a rain floods where interception <= maximum x 0.2 i x 0.8: between 32 % and 48 %, checks 3 and 4.
            Assert.InRange(simulation.WaterInterception / simulation.WaterInterceptionExtremas.Maximum, 0.32f, 0.48f);

            RunUntil(story, 10f);

            // Each flooded check adds 100 per m2 of green roof and 3.5 per m2 of the map outside the roofs.
            Assert.Equal(2 * (300f * 100f + (40f * 40f - 400f) * 3.5f), simulation.CostsModifier, 1);
            // Two checks flood, yet the Flooded text appears only once.
            Assert.Single(messages, Popup("Flooded"));
            Assert.Contains(Popup("EndOfRain"), messages);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WindBreaksTreesOnlyWhereTreeCoverIsThin(bool denseCover)
        {
            // A 400 x 400 map, so the dense cover below is large enough to count.
            const int size = 400;
            const int trees = 20;
            var messages = new List<string>();
            // A row of trees on a strip of ground, as the map generator lays them.
            StoryModeController story = StartScenario(Scenario.ID.wind, size, messages, map =>
            {
                var ground = new GameObject("Ground", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(AreaElement), typeof(AreaColisionHelper)) { layer = 8 };
                // A ground strip from x 10 to 230 and z 40 to 60, with the trees standing 10 m
                // apart along its middle line at z 50.
                var mesh = new Mesh { vertices = new[] { new Vector3(10, 0, 40), new Vector3(10, 0, 60), new Vector3(230, 0, 60), new Vector3(230, 0, 40) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
                ground.GetComponent<MeshFilter>().sharedMesh = mesh;
                ground.GetComponent<MeshCollider>().sharedMesh = mesh;
                ground.GetComponent<AreaElement>().SetData(_assets.Elements[ID.groundCover], null);
                for (int i = 0; i < trees; i++)
                {
                    var tree = new GameObject("Tree", typeof(MeshFilter), typeof(MeshRenderer), typeof(PointElement));
                    tree.transform.position = new Vector3(20 + i * 10, 0, 50);
                    tree.GetComponent<PointElement>().SetData(_assets.Elements[ID.tree1]);
                }
            });
            if (denseCover)
            {
                // A wood over nine tenths of the map.
                var cells = new List<Vector2Int>();
                for (int x = 0; x < size; x++)
                {
                    // 400 x 9 / 10 = 360 rows, so 144000 cells of trees, nine tenths of the map.
                    for (int y = 0; y < size * 9 / 10; y++)
                    {
                        cells.Add(new Vector2Int(x, y));
                    }
                }
                Object.FindObjectOfType<MapData>().AddToExistanceGrid(cells.ToArray(), _assets.Elements[ID.tree2]);
            }

            RunUntil(story, Scenes.Scenarios[(int)Scenario.ID.wind]._scenarioDuration);
            // One extra frame after the last day, so the end-of-scenario messages and tree
            // removals have run.
            Engine.Step();

            int left = Object.FindObjectsOfType<PointElement>().Length;
            string[] damage = messages.Where(m => m.StartsWith(Popup("WindDamage"))).ToArray();
            if (denseCover)
            {
                Assert.Equal(trees, left);
                Assert.Empty(damage);
                Assert.Contains(Popup("WindSuccess"), messages);
            }
            else
            {
                Assert.True(left < trees);
                // Each damage message is the popup text followed by a count, and the counts must
                // add up to the trees that are gone.
                Assert.Equal(trees - left, damage.Sum(m => int.Parse(m.Substring(Popup("WindDamage").Length))));
                Assert.DoesNotContain(Popup("WindSuccess"), messages);
            }
        }

        [Theory]
        [InlineData(10f)]
        [InlineData(5.5f)]
        public void AWindGameSavedAfterTheFirstGustLoadsBackBlowingCalmingAndEndingAsItWould(float saveDay)
        {
            StoryModeController story = StartScenario(Scenario.ID.wind, 40, new List<string>());
            ScenarioDataHolder wind = Scenes.Scenarios[(int)Scenario.ID.wind];
            // From its first tick the wind blows a tick time times the frequency multiplier, then calms a tick time divided by it.
            float gust = wind.TickTime * wind.TickFrequencyMultiplier;
            // The next gust starts after the first delay, one gust and one calm.
            float next = wind.FirstTickDelay + gust + wind.TickTime / wind.TickFrequencyMultiplier;
            RunUntil(story, saveDay);
            // The clock is paused before saving, so the saved time is the day reached.
            story.PauseTime();

            var loaded = (WindScenario)SaveAndLoad();
            // The reload made a new controller, so the old reference is replaced.
            story = Object.FindObjectOfType<StoryModeController>();

            // Saved on day 5.5 the wind must come back blowing; saved on day 10 it must come back
            // calm, depending on whether the save fell before the first gust ended.
            Assert.Equal(saveDay < wind.FirstTickDelay + gust, loaded.IsWindActive);
            // Just before the next gust, just after it starts, and just after it ends, each 0.2
            // day off the computed time.
            RunUntil(story, next - 0.2f);
            Assert.False(loaded.IsWindActive);
            RunUntil(story, next + 0.2f);
            Assert.True(loaded.IsWindActive);
            RunUntil(story, next + gust + 0.2f);
            Assert.False(loaded.IsWindActive);
            // The loaded game ends on the scenario's last day, as it would have.
            RunUntil(story, wind._scenarioDuration + 1f);
            Assert.True(story.IsTimePaused());
            Assert.InRange(story.CurrentTime, wind._scenarioDuration, wind._scenarioDuration + 0.1f);
        }

        [Fact]
        public void TaxRaiseMultipliesMaintenanceCostsEachMonth()
        {
            var messages = new List<string>();
            StoryModeController story = StartScenario(Scenario.ID.taxRaise, 40, messages);
            ScenarioDataHolder tax = Scenes.Scenarios[(int)Scenario.ID.taxRaise];
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            Object.FindObjectOfType<MapData>().UpdateElementQuantity(_assets.Elements[ID.bigDecidousTree], 40f);
            float costs = simulation.MaintanceCosts;
            Assert.True(costs > 0f);

            RunUntil(story, tax.FirstTickDelay - 1f);
            // Before the first tick, total costs equal the raw maintenance costs.
            Assert.Equal(costs, simulation.TotalMaintanceCosts, 3);
            for (int month = 1; month <= 3; month++)
            {
                RunUntil(story, tax.FirstTickDelay + tax.TickTime * (month - 1) + 1f);
                // After the nth monthly tick costs are multiplied by TickMultiplier to the nth; a
                // multiplier of 1.1 gives 1.21 x costs in month 2.
                Assert.Equal(costs * Mathf.Pow(tax.TickMultiplier, month), simulation.TotalMaintanceCosts, 2);
            }

            // The text is the popup followed by the total raise in percent with two decimals; 1.1
            // cubed gives (1.331 - 1) x 100 = 33.10.
            string Raise(int month) => Popup("TaxApplied") + ((Mathf.Pow(tax.TickMultiplier, month) - 1) * 100).ToString("F2") + "%.";
            // A raise message is expected after the first and third months, not after the second.
            Assert.Equal(new[] { Raise(1), Raise(3) }, messages.Where(m => m.StartsWith(Popup("TaxApplied"))));
        }

        [Fact]
        public void TheScenarioEndsAtItsDurationRaisingOnScenarioFinished()
        {
            StoryModeController story = StartScenario(Scenario.ID.rain, 40, new List<string>());
            float duration = Scenes.Scenarios[(int)Scenario.ID.rain]._scenarioDuration;
            int finished = 0;
            story.OnScenarioFinished += () => finished++;

            RunUntil(story, duration - 0.5f);
            Assert.Equal(0, finished);
            // Time left is the duration minus the current time.
            Assert.Equal(duration - story.CurrentTime, story.ScenarioTimeLeft, 3);

            RunUntil(story, duration + 1f);
            Assert.Equal(1, finished);
            Assert.True(story.IsTimePaused());
            // The clock pauses within 0.1 day of the duration, and OnScenarioFinished fires once,
            // not on every later frame.
            Assert.InRange(story.CurrentTime, duration, duration + 0.1f);
        }

        [Fact]
        public void APauseStopsTheClockAndItsTimers()
        {
            StoryModeController story = StartScenario(Scenario.ID.taxRaise, 40, new List<string>());
            var ticks = new List<float>();
            // Each timer tick reports the current game time, as the check on the last tick shows.
            Object.FindObjectOfType<GameTimer>().OnTimerTick += ticks.Add;
            bool built = false;
            RunUntil(story, 2f);
            Assert.Equal(story.CurrentTime, ticks[^1]);
            // A construction of three days, as a tool queues it.
            story.StartTimerForAction(3f, _ => built = true, null);

            story.PauseTime();
            float paused = story.CurrentTime;
            int tickCount = ticks.Count;
            // 600 frames while paused must move neither the time nor the ticks, nor fire the
            // timer.
            Engine.Step(600);

            Assert.True(story.IsTimePaused());
            Assert.Equal(paused, story.CurrentTime);
            Assert.Equal(tickCount, ticks.Count);
            Assert.False(built);

            story.ResumeTime();
            // The timer counts only running time: not done 2.9 days after the pause day, done by
            // 3.1.
            RunUntil(story, paused + 2.9f);
            Assert.False(built);
            RunUntil(story, paused + 3.1f);
            Assert.True(built);
        }
    }
}
