/*
 * Drives the game scene frame by frame with Engine.Step and checks what SimulationData reports
 * after the map changes. Each test first builds the scene through LoadGameScene, which sizes the
 * map, adds a ground object, lets the test lay elements, and runs the AreaInitializer until it
 * reports it has finished. Changes go in through MapData (UpdateElementQuantity with signed
 * quantities, AddToExistanceGrid and RemoveFromExistanceGrid for cells). They are read back from
 * SimulationData's totals, its temperature map or its events. Expected values are computed from
 * the same DataAssets coefficients, and the last test reuses StoryModeTests' prepared-map, save
 * and load helpers.
 */
using System;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Scenario = Taldatec.CoAdapt.StoryMode.Scenario;

namespace CoAdapt.Tests
{
    /// <summary>The simulation as the game scene joins it: MapData raises every change, SimulationListener follows.</summary>
    public class SimulationTests : OwnDataFolderTests
    {
        /// <summary>
        /// Coefficients for the expected values, read from the same element data the game uses;
        /// xUnit builds a new test instance, and so a new DataAssets, for each test.
        /// </summary>
        private readonly DataAssets _assets = new DataAssets();

        /// <summary>
        /// The game scene on a 20 m map, started as the map generator starts it: the ground's surface, then the simulation;
        /// <paramref name="prepare"/> lays the map's elements first.
        /// </summary>
        private static MapData LoadGameScene(Action<MapData> prepare = null)
        {
            // The game is started before its scene is loaded; every test that calls this gets a
            // freshly loaded scene.
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            MapData map = Object.FindObjectOfType<MapData>();
            // A 20 x 20 map; at the default cell size it has 400 cells, which the temperature
            // average test divides by.
            map.WorldSize = new Vector2(20, 20);
            // The ground object must exist before FindAndInitialize, so the initializer finds a
            // surface on layer 8 tagged Ground.
            new GameObject("Surface Solid") { layer = 8, tag = "Ground" };
            prepare?.Invoke(map);
            AreaInitializer initializer = Object.FindObjectOfType<AreaInitializer>();
            bool initialized = false;
            // The handler is attached before FindAndInitialize, so the flag is set whether the
            // event fires inside that call or on a later frame.
            initializer.OnInitializationFinished += () => initialized = true;
            initializer.FindAndInitialize();
            // At most 300 frames; if the initializer never finishes, the assert below fails
            // instead of the loop hanging.
            for (int i = 0; i < 300 && !initialized; i++)
            {
                Engine.Step();
            }
            Assert.True(initialized);
            return map;
        }

        /// <summary>
        /// The five social levels averaged with each level weighted by itself: the sum of squares
        /// over the sum. For levels 1, 3, 0, 0, 0 that is (1 + 9) / 4 = 2.5. When all five are zero
        /// it returns 0 / 0, which is NaN.
        /// </summary>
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

            // Quantities are deltas: this adds 20 units of flower bed, and each total is expected
            // to scale linearly with them.
            map.UpdateElementQuantity(bed, 20f);

            Assert.Equal(bed.OxygenProduction * 20f, simulation.OxygenProduction, 3);
            Assert.Equal(bed.CarbonDioxideAbsorbtion * 20f, simulation.CarbonDioxideAbsorbtion, 3);
            Assert.Equal(bed.MaintanceCost * 20f, simulation.MaintanceCosts, 3);
            // Biodiversity is an average, not a total, so with one element on the map it equals
            // that element's modifier whatever the quantity.
            Assert.Equal(bed.BiologicalDiversityModifier, simulation.BiologicalDiversityAverage, 3);
            Assert.Equal(SocialAverage(bed), simulation.SocialBenefitsAverage, 3);

            map.UpdateElementQuantity(tree, tree.size);
            map.UpdateElementQuantity(pv, 10f);
            // The negative delta takes the flower bed off again, so the expectations below count
            // only the tree and the PV house.
            map.UpdateElementQuantity(bed, -20f);

            // Here the tree's oxygen and CO2 come from its converted weights times its size, and
            // the PV house adds neither to them nor to the biodiversity average.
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
            // A far corner pixel, kept to prove that the update touches only the changed cell.
            Color untouched = simulation.TemperatureMap.GetPixel(0, 0);

            map.AddToExistanceGrid(new[] { new Vector2Int(3, 4) }, concrete);
            map.AddToExistanceGrid(new[] { new Vector2Int(3, 4) }, tree);
            // The temperature map and average are checked only after a frame has run.
            Engine.Step();

            // One warming and one cooling element: the cell is the base temperature plus both.
            float cell = calculation.AverageTemperature + concrete.TemperatatureModifier + _assets.WeightConversion.ConvertTemperature(tree.TemperatureModifierWeight);
            // A cell's temperature is stored as the alpha of its pixel, scaled so
            // MinimumTemperature maps to 0 and MinimumTemperature + TemperatureRange maps to 1.
            float alpha = (cell - calculation.MinimumTemperature) / calculation.TemperatureRange;
            Assert.Equal(alpha, simulation.TemperatureMap.GetPixel(3, 4).a, 0.005);
            Assert.Equal(untouched, simulation.TemperatureMap.GetPixel(0, 0));
            // One cell of 400 changes, so the map's average moves by that cell's change from the
            // base divided by 400.
            Assert.Equal(before + (cell - calculation.AverageTemperature) / 400f, simulation.AverageTemperature, 0.005);

            map.RemoveFromExistanceGrid(new[] { new Vector2Int(3, 4) }, concrete);
            map.RemoveFromExistanceGrid(new[] { new Vector2Int(3, 4) }, tree);
            Engine.Step();

            // Removing both elements from the cell brings the average back to where it started.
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
            // Worked out, warming is 3 + 0.667 + 0.167 = 3.833 and cooling is 1.5 + 0.333 + 0.167
            // = 2.0.
            float cooling = 1.5f + 0.5f / 1.5f + 0.5f * 0.5f / 1.5f;
            // The cell is therefore expected at 1.833 above the base temperature before scaling to
            // alpha.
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
            // A further 400 on top of the first 100 gives 500 m2 of green roof in all.
            map.UpdateElementQuantity(greenRoof, 400f);

            Assert.True(small > 0f);
            Assert.True(simulation.WaterInterception > small);
        }

        [Fact]
        public void ASoakingWellHoldsBackASmallRoofsRainButOverflowsUnderALargeOne()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            map.UpdateElementQuantity(_assets.Elements[ID.Roof], 100f);
            map.UpdateElementQuantity(_assets.Elements[ID.soakingWell], 1f);
            float small = simulation.WaterInterception;

            // Adds 900 to the first 100, so the roof totals 1000 m2, ten times the first.
            map.UpdateElementQuantity(_assets.Elements[ID.Roof], 900f);

            // Ten times the roof: the well fills and spills what it cannot soak away, holding back less than ten times as much.
            Assert.True(small > 0f);
            // The upper bound keeps at least 1 below ten times the small value, so a well that
            // scaled in proportion would fail.
            Assert.InRange(simulation.WaterInterception, small, 10f * small - 1f);
        }

        [Fact]
        public void TheShownMaintenanceCostsAndEnergyKeepTheirModifiersWhenTheRangesAreRecalculated()
        {
            MapData map = LoadGameScene();
            SimulationData simulation = Object.FindObjectOfType<SimulationData>();
            SimulationListener listener = Object.FindObjectOfType<SimulationListener>();
            map.UpdateElementQuantity(_assets.Elements[ID.bigDecidousTree], 40f);
            map.UpdateElementQuantity(_assets.Elements[ID.House_PV], 10f);
            // A cost multiplier, an added cost and an added energy amount, set on the listener
            // before the ranges are recalculated.
            listener.SetCostsMultiplier(1.05f);
            listener.SetCostsModifier(300f);
            listener.SetEnergyCostModifier(50f);
            // NaN compares unequal to everything, so an event that never fires fails the equality
            // asserts.
            float costs = float.NaN, energy = float.NaN;
            simulation.OnMaintenaceCostsUpdated += value => costs = value;
            simulation.OnEnergyConsumptionUpdated += value => energy = value;

            // Recalculating the extreme values raises both update events; they must carry the
            // totals with the modifiers applied, not the raw sums.
            Object.FindObjectOfType<ExtremeValuesCalculator>().CalculateExtremeValues();

            Assert.Equal(simulation.TotalMaintanceCosts, costs, 3);
            Assert.Equal(simulation.TotalEnergyConsumption, energy, 3);
            // Shows that the modifiers really change the shown cost, so the assert above is not
            // trivially true.
            Assert.NotEqual(simulation.MaintanceCosts, costs);
        }

        [Fact]
        public void AMapOfTwoMetreCellsInitializesWithATreeDrawnByNoRendererAnAreaOfNoCircuitAndABuildingOverItsEdge()
        {
            PointElement tree = null;
            AreaElement lawn = null;
            BuildingElement building = null;
            LoadGameScene(map =>
            {
                // With 2 m cells the 20 m map is 10 x 10 cells, indexed 0 to 9.
                map.SetCellSize(2f);
                // A tree whose model is not drawn yet: no mesh renderer on it or under it.
                var treeObject = new GameObject("Tree", typeof(BoxCollider), typeof(PointElement));
                treeObject.transform.position = new Vector3(5f, 0f, 4f);
                tree = treeObject.GetComponent<PointElement>();
                tree.SetData(_assets.Elements[ID.tree1]);
                // A 10 x 10 m lawn given an empty circuit.
                var lawnObject = new GameObject("Lawn", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider)) { layer = 8, tag = "Grass" };
                lawnObject.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(2, 0, 8), new Vector3(2, 0, 18), new Vector3(12, 0, 18), new Vector3(12, 0, 8) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
                lawn = lawnObject.AddComponent<AreaElement>();
                // An empty array as the area's circuit; its size must still come from the mesh, 10
                // x 10 m.
                lawn.SetData(_assets.Elements[ID.lawn], new Vector2[0]);
                lawnObject.AddComponent<AreaColisionHelper>();
                // A 6 m building from x 15 to 23, over the map's edge at 20: its roof and south wall.
                var buildingObject = new GameObject("Building", typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider)) { layer = 6 };
                var mesh = new Mesh
                {
                    vertices = new[] { new Vector3(15, 6, 1), new Vector3(15, 6, 5), new Vector3(23, 6, 5), new Vector3(23, 6, 1), new Vector3(15, 0, 1), new Vector3(23, 0, 1) },
                    triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 0, 3, 4, 3, 5 }
                };
                buildingObject.GetComponent<MeshFilter>().sharedMesh = mesh;
                buildingObject.GetComponent<MeshCollider>().sharedMesh = mesh;
                // The renderer is given a material built from the Standard shader.
                buildingObject.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                building = buildingObject.AddComponent<BuildingElement>();
                building.SetData(_assets.Elements[ID.Building]);
                // The roof gets its own element data, separate from the building's.
                building.SetRoofData(_assets.Elements[ID.Roof]);
            });

            Assert.False(tree.InConstruction);
            Assert.Equal(100f, lawn.Size, 3);
            // The building spans x 15 to 23 and z 1 to 5. At 2 m cells that is columns 7 to 11 and
            // rows 0 to 2, but only columns 7 to 9 lie on the map, so (9, 1) is expected and
            // nothing past 9.
            Vector2Int[] cells = building.GetModifiedCells();
            Assert.Contains(new Vector2Int(9, 1), cells);
            Assert.All(cells, cell => Assert.InRange(cell.x, 7, 9));
        }

        [Fact]
        public void AGameOnThePreparedMapHoldsItsBoundsAndLoadsBackWithItsPvRoofWhichComesOffAtOnce()
        {
            // Loads the prepared map as a sandbox, with no scenario.
            StoryModeTests.StartOnPreparedMap(Scenario.ID.none);
            GameLoader.SaveHeader header = Object.FindObjectOfType<GameLoader>().GetSaveHeader(StoryModeTests.PreparedMap);
            GeneralData.BoundingBox bounds = Object.FindObjectOfType<GeneralData>().Coordinates;
            // The map's coordinates must match the bounds stored in the save file's header.
            Assert.Equal((header.LongitudeMin, header.LatitudeMin, header.LongitudeMax, header.LatitudeMax), (bounds.Left, bounds.Bottom, bounds.Right, bounds.Top));

            // PV panels put on a roof with the upgrade tool, the view over it, once the roof's panels are laid out.
            Engine.Step(60);
            BuildingElement building = Object.FindObjectsOfType<BuildingElement>()[0];
            Bounds box = building.GetComponent<Collider>().bounds;
            // Points the camera at the building's centre on the ground so the roof is on screen
            // for the click.
            Object.FindObjectOfType<CameraController>().Setup(new Vector3(box.center.x, 0f, box.center.z), new Vector3(50f, 0f, 0f), 40f);
            Object.FindObjectOfType<ToolSelector>().EnableUpgradeTool(_assets.Elements[ID.House_PV]);
            Engine.Step(30);
            // The cursor is placed on the roof's top centre, projected to screen coordinates.
            Input.SetMousePosition(UnityEngine.Camera.main.WorldToScreenPoint(new Vector3(box.center.x, box.max.y, box.center.z)));
            Engine.Step();
            // Press and release fall on separate frames, with a frame between them, as a real
            // click would.
            Input.Press(KeyCode.Mouse0);
            Engine.Step();
            Input.Release(KeyCode.Mouse0);
            Engine.Step();
            Assert.True(building.HasPVUpgrade);

            StoryModeTests.SaveAndLoad();
            // After loading, exactly one building carries the PV upgrade.
            building = Assert.Single(Object.FindObjectsOfType<BuildingElement>(), element => element.HasPVUpgrade);
            MapData map = Object.FindObjectOfType<MapData>();
            // The PV house quantity on the map equals the building's roof area.
            Assert.Contains((ID.House_PV, building.RoofArea), map.SimpleList());
            // The context menu takes the upgrade off before the loaded roof's panels are laid out.
            Object.FindObjectOfType<BuildingUpgradeTool>(true).RemoveElementFromBuilding(building, BuildingUpgradeTool.UpgradeType.pv);
            Engine.Step(60);

            Assert.False(building.HasPVUpgrade);
            // No PV entry is left above a small tolerance, so a leftover near-zero float still
            // passes.
            Assert.DoesNotContain(map.SimpleList(), entry => entry.Item1 == ID.House_PV && entry.Item2 > 0.001f);
        }
    }
}
