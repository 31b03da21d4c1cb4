using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CoAdapt.Tests
{
    /// <summary>The simulation as the game scene joins it: MapData raises every change, SimulationListener follows.</summary>
    public class SimulationTests
    {
        private readonly DataAssets _assets = new DataAssets();

        /// <summary>The game scene on a 20 m map, started as the map generator starts it: the ground's surface, then the simulation.</summary>
        private static MapData LoadGameScene()
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            MapData map = Object.FindObjectOfType<MapData>();
            map.WorldSize = new Vector2(20, 20);
            new GameObject("Surface Solid") { layer = 8, tag = "Ground" };
            AreaInitializer initializer = Object.FindObjectOfType<AreaInitializer>();
            bool initialized = false;
            initializer.OnInitializationFinished += () => initialized = true;
            initializer.FindAndInitialize();
            for (int i = 0; i < 300 && !initialized; i++)
            {
                Engine.Step();
            }
            Assert.True(initialized);
            return map;
        }

        private static float SocialAverage(ElementData data)
        {
            int[] levels = { data.SocialBenefits1, data.SocialBenefits2, data.SocialBenefits3, data.SocialBenefits4, data.SocialBenefits5 };
            float weighted = 0, count = 0;
            foreach (int level in levels)
            {
                weighted += level * level;
                count += level;
            }
            return weighted / count;
        }

        [Fact]
        public void PlacingAnElementMovesTheIndicatorsByItsCoefficients()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            ElementData bed = _assets.Elements[ID.flowerBed];
            ElementData tree = _assets.Elements[ID.bigDecidousTree];
            ElementData pv = _assets.Elements[ID.House_PV];
            WeightConversionData weights = _assets.WeightConversion;

            map.UpdateElementQuantity(bed, 20f);

            Assert.Equal(bed.OxygenProduction * 20f, simulation.OxygenProduction, 3);
            Assert.Equal(bed.CarbonDioxideAbsorbtion * 20f, simulation.CarbonDioxideAbsorbtion, 3);
            Assert.Equal(bed.MaintanceCost * 20f, simulation.MaintanceCosts, 3);
            Assert.Equal(bed.BiologicalDiversityModifier, simulation.BiologicalDiversityAverage, 3);
            Assert.Equal(SocialAverage(bed), simulation.SocialBenefitsAverage, 3);

            map.UpdateElementQuantity(tree, tree.size);
            map.UpdateElementQuantity(pv, 10f);
            map.UpdateElementQuantity(bed, -20f);

            Assert.Equal(weights.ConvertOxygen(tree.OxygenProductionWeight) * tree.size, simulation.OxygenProduction, 3);
            Assert.Equal(weights.ConvertCO2(tree.CarbonDioxideAbsorbtionWeight) * tree.size, simulation.CarbonDioxideAbsorbtion, 3);
            Assert.Equal(pv.EnergyConsumption * 10f, simulation.EnergyConsumption, 3);
            Assert.Equal(tree.MaintanceCost * tree.size + pv.MaintanceCost * 10f, simulation.MaintanceCosts, 3);
            Assert.Equal(tree.BiologicalDiversityModifier, simulation.BiologicalDiversityAverage, 3);
        }

        [Fact]
        public void ACellUpdateRecomputesThatCellOfTheTemperatureMapAndTheAverage()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            CalculationDataHolder calculation = _assets.Calculation;
            ElementData concrete = _assets.Elements[ID.basicConcrate];
            ElementData tree = _assets.Elements[ID.bigDecidousTree];
            float before = simulation.AverageTemperature;
            Color untouched = simulation.TemperatureMap.GetPixel(0, 0);

            map.AddToExistanceGrid(new[] { new Vector2Int(3, 4) }, concrete);
            map.AddToExistanceGrid(new[] { new Vector2Int(3, 4) }, tree);
            Engine.Step();

            // One warming and one cooling element: the cell is the base temperature plus both.
            float cell = calculation.AverageTemperature + concrete.TemperatatureModifier + _assets.WeightConversion.ConvertTemperature(tree.TemperatureModifierWeight);
            float alpha = (cell - calculation.MinimumTemperature) / calculation.TemperatureRange;
            Assert.Equal(alpha, simulation.TemperatureMap.GetPixel(3, 4).a, 0.005);
            Assert.Equal(untouched, simulation.TemperatureMap.GetPixel(0, 0));
            Assert.Equal(before + (cell - calculation.AverageTemperature) / 400f, simulation.AverageTemperature, 0.005);

            map.RemoveFromExistanceGrid(new[] { new Vector2Int(3, 4) }, concrete);
            map.RemoveFromExistanceGrid(new[] { new Vector2Int(3, 4) }, tree);
            Engine.Step();

            Assert.Equal(before, simulation.AverageTemperature, 0.001);
        }

        [Fact]
        public void SeveralWarmingAndCoolingElementsInOneCellAddWithDiminishingWeight()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            CalculationDataHolder calculation = _assets.Calculation;
            foreach (ID id in new[] { ID.Roof, ID.basicConcrate, ID.pavementPermable, ID.lawn, ID.groundCover, ID.smallDecidousTree })
            {
                map.AddToExistanceGrid(new[] { new Vector2Int(3, 4) }, _assets.Elements[id]);
            }
            Engine.Step();

            // Roof +3, concrete +2, pavement +1 (weight 4); lawn and ground cover -0.5, small tree -1.5 (weight 2). The strongest
            // of each side counts in full; each weaker one is divided by the stronger ones beyond 1 and multiplied by the others.
            float warming = 3f + 2f / 3f + 1f / 3f / 2f;
            float cooling = 1.5f + 0.5f / 1.5f + 0.5f * 0.5f / 1.5f;
            float alpha = (calculation.AverageTemperature + warming - cooling - calculation.MinimumTemperature) / calculation.TemperatureRange;
            Assert.Equal(alpha, simulation.TemperatureMap.GetPixel(3, 4).a, 0.005);
        }

        [Fact]
        public void WaterInterceptionRisesWithAGreenRoofArea()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            ElementData greenRoof = _assets.Elements[ID.greenRoofExtensive];

            map.UpdateElementQuantity(greenRoof, 100f);
            float small = simulation.WaterInterception;
            map.UpdateElementQuantity(greenRoof, 400f);

            Assert.True(small > 0f);
            Assert.True(simulation.WaterInterception > small);
        }
    }
}
