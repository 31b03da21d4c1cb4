/*
 * Builds every map element from one OSM XmlDocument by driving nine builders in a fixed order from
 * a single coroutine. Each builder gets the same document and the shared CancellationTokenSource
 * through LoadData, and is then asked to BuildElements under one new root object with its own name
 * prefix, layer and tag. The vegetation builder loads early but is built only after every builder
 * reports it is idle, because its placement accepts spots only where its raycasts hit colliders
 * tagged Grass or Ground. Stop cancels the shared token, replaces it with a fresh one and stops
 * every builder.
 */
using System.Collections;
using System.Threading;
using System.Xml;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Mantém o uso do componente e gera Elementos do terreno com base na chamada OpenStreetMapData.
    /// </summary>
    public class OpenStreetMapElementsGenerator : MonoBehaviour
    {
        private const string ROOT_NAME = "Open Street Map Elements";

        /// <summary>
        /// Passed to every builder's LoadData. Stop cancels it and swaps in a new instance, so
        /// builders that already hold the old source see the cancellation while the next Generate
        /// starts with an uncancelled one.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource = new CancellationTokenSource();

        [SerializeField] private GrassElementsBuilder _grassElementBuilder;
        [SerializeField] private MeadowElementsBuilder _meadowElementBuilder;
        [SerializeField] private SandElementsBuilder _sandElementBuilder;
        [SerializeField] private WaterElementsBuilder _waterElementBuilder;
        [SerializeField] private BuildingElementsBuilder _buildingElementBuilder;
        [SerializeField] private BridgeElementsBuilder _bridgeElementBuilder;
        [SerializeField] private HighwayElementsBuilder _highwayElementBuilder;
        [SerializeField] private ParkingElementsBuilder _parkingElementBuilder;
        [SerializeField] private VegetationElementsBuilder _vegetationElementBuilder;

        /// <summary>
        /// Non-null only while GenerateCoroutine runs, which keeps IsGenerating true even in the
        /// gap before any builder has started. It is cleared at the end of the coroutine or by
        /// Stop.
        /// </summary>
        private Coroutine _generateCoroutine;

        /// <summary>
        /// Define se está gerando Elementos do Terreno.
        /// </summary>
        public bool IsGenerating =>
            _grassElementBuilder.IsGenerating ||
            _meadowElementBuilder.IsGenerating || 
            _sandElementBuilder.IsGenerating || 
            _waterElementBuilder.IsGenerating || 
            _buildingElementBuilder.IsGenerating || 
            _bridgeElementBuilder.IsGenerating || 
            _highwayElementBuilder.IsGenerating || 
            _parkingElementBuilder.IsGenerating || 
            _vegetationElementBuilder.IsGenerating ||
            _generateCoroutine != null;

        /// <summary>
        /// Gera Elementos do Terreno com base nos dados fornecidos.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        public void Generate(XmlDocument data)
        {
            // A call made while the coroutine or any builder is still active is ignored, and no
            // extra root object is created.
            if (IsGenerating)
                return;

            // All generated elements are parented under this root, and a new root is created for
            // each accepted call.
            var rootObject = new GameObject(ROOT_NAME);

            _generateCoroutine = StartCoroutine(GenerateCoroutine(data, rootObject.transform));
        }

        /// <summary>
        /// Para a geração de Elementos do Terreno.
        /// </summary>
        public void Stop()
        {
            // When nothing is running this returns early, so the token is only cancelled and
            // replaced during an active generation.
            if (!IsGenerating) return;

            if (_generateCoroutine != null)
                StopCoroutine(_generateCoroutine);
            _generateCoroutine = null;

            // Cancelling before replacing is what reaches the background loads already started
            // with the old source.
            cancelationTokenSource.Cancel();
            cancelationTokenSource = new CancellationTokenSource();
            
            _grassElementBuilder.Stop();
            _meadowElementBuilder.Stop();
            _sandElementBuilder.Stop();
            _waterElementBuilder.Stop();
            _buildingElementBuilder.Stop();
            _bridgeElementBuilder.Stop();
            _highwayElementBuilder.Stop();
            _parkingElementBuilder.Stop();
            _vegetationElementBuilder.Stop();
        }

        /// <summary>
        /// Gera Elementos do Terreno com base nos dados fornecidos.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        private IEnumerator GenerateCoroutine(XmlDocument data, Transform rootTransform)
        {
            // BuildElements follows LoadData without a yield. In the builders shown, LoadData only
            // starts a background Task, so waiting for the loaded data is left to each builder.
            _grassElementBuilder.LoadData(data, cancelationTokenSource);
            _grassElementBuilder.BuildElements("Grass", rootTransform, 8, "Grass");

            _meadowElementBuilder.LoadData(data, cancelationTokenSource);
            _meadowElementBuilder.BuildElements("Meadow", rootTransform, 8, "Grass");

            _sandElementBuilder.LoadData(data, cancelationTokenSource);
            // Sand, grass and meadow get the Ground and Grass tags, which are the only tags the
            // vegetation raycasts accept as valid ground.
            _sandElementBuilder.BuildElements("Sand", rootTransform, 8, "Ground");

            _waterElementBuilder.LoadData(data, cancelationTokenSource);
            _waterElementBuilder.BuildElements("Water", rootTransform, 10, "Untagged");

            _buildingElementBuilder.LoadData(data, cancelationTokenSource);
            _buildingElementBuilder.BuildElements("Building", rootTransform, 6, "Untagged");

            _bridgeElementBuilder.LoadData(data, cancelationTokenSource);
            _bridgeElementBuilder.BuildElements("Bridge", rootTransform, 8, "Path");

            _highwayElementBuilder.LoadData(data, cancelationTokenSource);
            _highwayElementBuilder.BuildElements("Highway", rootTransform, 8, "Path");

            _parkingElementBuilder.LoadData(data, cancelationTokenSource);
            _parkingElementBuilder.BuildElements("Parking", rootTransform, 8, "Path");

            // Vegetation data is parsed in the background together with the other builders, but
            // its build is held back by the wait below.
            _vegetationElementBuilder.LoadData(data, cancelationTokenSource);
            // Waits until every builder, vegetation included, reports that it is not generating.
            yield return new WaitUntil(() =>
                !_grassElementBuilder.IsGenerating &&
                !_meadowElementBuilder.IsGenerating &&
                !_sandElementBuilder.IsGenerating &&
                !_waterElementBuilder.IsGenerating &&
                !_buildingElementBuilder.IsGenerating &&
                !_bridgeElementBuilder.IsGenerating &&
                !_highwayElementBuilder.IsGenerating &&
                !_parkingElementBuilder.IsGenerating &&
                !_vegetationElementBuilder.IsGenerating
            );
            // Built last, so the surface colliders from the earlier builders already exist when
            // its raycasts run.
            _vegetationElementBuilder.BuildElements("Vegetation", rootTransform, 0, "Untagged");

            _generateCoroutine = null;
        }
    }
}
