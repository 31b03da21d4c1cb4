/*
 * Builds the map editor's objects at runtime and wires them to each other through SetGameField
 * calls. BuildTools is the entry point: it creates the input objects, the "Elements" parent, the
 * camera rig with its highlighter and the element prefabs, then the nine tools, which it hands to
 * one ToolSelector. The Spawning table and the ground prefab come out of BuildElementPrefabs.
 * Part, Blank and BoxMesh are shared helpers. They give each visible object its own placeholder
 * material and a box mesh sized by the caller.
 */
using System;
using System.Collections.Generic;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Audio;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.UI.Tutorial;
using Taldatec.CoAdapt.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The map editor in the game scenes: the tools and their selector, the camera with the outline of the object the
    /// tools point at, the event system, the sounds, and the element prefabs the tools place (plain meshes with their
    /// MapElement; missing art is a blank placeholder).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>What the element buttons of the game scene last built hand the tools, by element.</summary>
        public static Dictionary<ID, SpawningData> Spawning { get; private set; }

        /// <summary>Every tool, disabled until the selector enables one; placed elements go under "Elements".</summary>
        private static EditorTool[] BuildTools(DataAssets data, MapData mapData, GeneralData generalData, GameObject buildingGrid, bool tutorial)
        {
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModuleWithFocusGO));
            var gestures = new GameObject("GestureRecognizerManager").AddComponent<GestureRecognizerManager>();
            Transform elements = new GameObject("Elements").transform;
            // The highlighter is built with the camera because it needs the CameraController and
            // the OutlineRenderer made there; several tools then share this one instance.
            ObjectHighlighter highlighter = BuildCamera(mapData, gestures);
            // This also fills Spawning, so it runs before the tools exist, and the element buttons
            // can read Spawning once this method returns.
            GameObject groundPrefab = BuildElementPrefabs(data);
            Transform toolsParent = new GameObject("Tools").transform;

            // Every tool's GameObject is named after its type, sits under "Tools" and starts
            // disabled, so no tool runs until the selector turns one on. The per-tool fields are
            // set here; the fields that all tools share are set in the loop below.
            T Tool<T>(params (string field, object value)[] fields) where T : EditorTool
            {
                var tool = new GameObject(typeof(T).Name).AddComponent<T>();
                tool.transform.SetParent(toolsParent);
                tool.enabled = false;
                foreach ((string field, object value) in fields)
                {
                    SetGameField(tool, field, value);
                }
                return tool;
            }

            var holeGenerator = new GameObject("TerrainHoleGenerator").AddComponent<TerrainHoleGenerator>();
            SetGameField(holeGenerator, "_mapData", mapData);
            var selector = new GameObject("ToolSelector").AddComponent<ToolSelector>();
            // The order of this array must match selectorFields, because the loop pairs them by
            // index. The tutorial's selection tool takes slot 0, so it is still stored in
            // "_selectionTool".
            EditorTool[] tools =
            {
                tutorial ? Tool<TutorialSelectionTool>(("_objectHighlighter", highlighter)) : Tool<SelectionTool>(("_objectHighlighter", highlighter)),
                Tool<DemolishTool>(("_groundPrefab", groundPrefab), ("_objectHighlighter", highlighter)),
                Tool<CutingTool>(("_buildingParent", elements), ("_cutIndicator", BuildCutIndicator()), ("_objectHighlighter", highlighter)),
                Tool<FillAreaTool>(("_objectHighlighter", highlighter)),
                Tool<MergingTool>(),
                Tool<PointBuildingTool>(("_buildingParent", elements)),
                Tool<GridBuildingTool>(("_buildingParent", elements)),
                Tool<LineBuildingTool>(("_buildingParent", elements), ("_terrainHoleGenerator", holeGenerator)),
                Tool<BuildingUpgradeTool>(("_objectHighlighter", highlighter))
            };
            string[] selectorFields =
            {
                "_selectionTool", "_demolishTool", "_cutingTool", "_fillAreaTool", "_mergingTool", "_pointBuildingTool", "_gridBuildingTool",
                "_lineBuildingTool", "_buildingUpgradeTool"
            };
            for (int i = 0; i < tools.Length; i++)
            {
                SetGameField(tools[i], "_mapData", mapData);
                SetGameField(tools[i], "_generalData", generalData);
                SetGameField(tools[i], "_gridElement", buildingGrid);
                // The layer mask constant is cast to int and then to LayerMask, so the tools keep
                // the same bits as a LayerMask value.
                SetGameField(tools[i], "_groundMask", (LayerMask)(int)LayerMaskBase.AreaElementLayerMask);
                SetGameField(tools[i], "_gestureRecognizer", gestures);
                SetGameField(selector, selectorFields[i], tools[i]);
            }
            BuildAudio(tools);
            return tools;
        }

        /// <summary>
        /// The camera rig: the holder the player moves and turns, the height above the ground under it, and the camera
        /// behind it at the zoom distance, which also draws the outline of the object the highlighter shows.
        /// </summary>
        private static ObjectHighlighter BuildCamera(MapData mapData, GestureRecognizerManager gestures)
        {
            var rig = new GameObject("CameraRig");
            // The rig is tilted 50 degrees about x, so the camera under it looks down at the map
            // at an angle.
            rig.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            Transform height = Part("Height", rig.transform, null);
            Transform virtualCamera = Part("Virtual Camera", height, null);
            virtualCamera.gameObject.tag = "MainCamera";
            virtualCamera.gameObject.AddComponent<Camera>();

            var outline = virtualCamera.gameObject.AddComponent<OutlineRenderer>();
            // This texture is both the outline camera's target and the renderer's input, which is
            // how the outline camera's image reaches the OutlineRenderer. Both textures take the
            // screen size at build time.
            var outlineTexture = new RenderTexture(Screen.width, Screen.height, 0) { name = "Outline" };
            SetGameField(outline, "_flatSubtractColor", new[] { Blank("OutlineRed"), Blank("OutlineYellow"), Blank("OutlineGreen"), Blank("OutlineCyan") });
            SetGameField(outline, "_inTex", outlineTexture);
            SetGameField(outline, "_outTex", new RenderTexture(Screen.width, Screen.height, 0) { name = "OutlineResult" });
            Transform outlineCamera = Part("Outline Camera", virtualCamera, null);
            outlineCamera.gameObject.AddComponent<Camera>().targetTexture = outlineTexture;
            // The outline camera and the displayer start inactive and are handed to the controller
            // as GameObjects.
            outlineCamera.gameObject.SetActive(false);
            Transform outlineDisplayer = Part("Outline Displayer", rig.transform, null);
            outlineDisplayer.gameObject.SetActive(false);

            var controller = rig.AddComponent<CameraController>();
            SetGameField(controller, "_mapData", mapData);
            SetGameField(controller, "_cameraHolderTransform", rig.transform);
            SetGameField(controller, "_heightParentTransform", height);
            SetGameField(controller, "_virtualCameraTransform", virtualCamera);
            SetGameField(controller, "_distFromGround", 10f);
            SetGameField(controller, "_outlineCamera", outlineCamera.gameObject);
            SetGameField(controller, "_outlineDisplayer", outlineDisplayer.gameObject);
            SetGameField(controller, "_gestureRecognizer", gestures);

            var highlighter = new GameObject("ObjectHighlighter").AddComponent<ObjectHighlighter>();
            Transform outlineObject = Part("Outline Object", highlighter.transform, null);
            outlineObject.gameObject.SetActive(false);
            // Part always adds a MeshFilter, even with a null mesh, so this lookup finds one.
            SetGameField(highlighter, "_outlineObjectMeshFilter", outlineObject.GetComponent<MeshFilter>());
            SetGameField(highlighter, "_cameraController", controller);
            SetGameField(highlighter, "_outlineRenderer", outline);
            return highlighter;
        }

        private static CutIndicator BuildCutIndicator()
        {
            var indicator = new GameObject("CutIndicator").AddComponent<CutIndicator>();
            // All three pieces share one 0.2 box mesh; the indicator itself starts hidden.
            Mesh box = BoxMesh(Vector3.one * 0.2f);
            SetGameField(indicator, "_startPoint", Part("Start", indicator.transform, box));
            SetGameField(indicator, "_endPoint", Part("End", indicator.transform, box));
            SetGameField(indicator, "_line", Part("Line", indicator.transform, box));
            SetGameField(indicator, "_cutMaterial", Blank("CutMaterial"));
            indicator.gameObject.SetActive(false);
            return indicator;
        }

        /// <summary>
        /// A prefab and a preview for each element the tools place, waiting under an inactive holder; returns the
        /// ground a demolished area turns back into.
        /// </summary>
        private static GameObject BuildElementPrefabs(DataAssets data)
        {
            Transform holder = new GameObject("ElementPrefabs").transform;
            // Prefabs under an inactive holder stay inactive in the scene, so their components do
            // not run until a copy is made.
            holder.gameObject.SetActive(false);
            // Spawning is replaced on each build, so it only holds entries from the scene built
            // last.
            Spawning = new Dictionary<ID, SpawningData>();
            // This one clip is shared by every element's ConstructionPlaySound.
            var constructed = new AudioClip { name = "ConstructionFinished", length = 1.5f };
            foreach ((SpawningData spawning, string component, string tag) in data.Spawning)
            {
                spawning.TargetPrefab = ElementPrefab(spawning.data, component, tag, holder);
                SetGameField(spawning.TargetPrefab.AddComponent<ConstructionPlaySound>(), "_constructionFinishedClip", constructed);
                // Line elements get the arrow preview and area elements get none. Point elements
                // get a 1x2x1 box, and any other kind gets an empty mesh.
                if (component == nameof(LineElement))
                {
                    spawning.previewPrefab = LineArrowPrefab(spawning.data, holder);
                }
                else if (component != nameof(AreaElement))
                {
                    Transform preview = Part(spawning.data.name + " Preview", holder, component == nameof(PointElement) ? BoxMesh(new Vector3(1f, 2f, 1f)) : new Mesh());
                    // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts against the
                    // map do not hit the previews.
                    preview.gameObject.layer = 2;
                    preview.gameObject.AddComponent<ObjectPreview>().SetupRenderer();
                    spawning.previewPrefab = preview.gameObject;
                }
                // The table is keyed by element id, so if two entries share an id, the later one
                // replaces the earlier.
                Spawning[spawning.data.elementID] = spawning;
            }
            // The ground prefab is made after the loop. It gets no construction sound and no
            // Spawning entry.
            return ElementPrefab(data.Elements[ID.ground], nameof(AreaElement), "Ground", holder);
        }

        /// <summary>Points stand in a box collider; lines, grids and areas get the meshes the tools make for them.</summary>
        private static GameObject ElementPrefab(ElementData element, string component, string tag, Transform holder)
        {
            GameObject prefab = Part(element.name, holder, null).gameObject;
            prefab.tag = tag;
            // BoxMesh stands on the origin, so a 1x2x1 box spans y from 0 to 2. The collider is
            // centred at up (0, 1, 0) with the same size, so it fits the mesh.
            if (component == nameof(PointElement))
            {
                prefab.GetComponent<MeshFilter>().sharedMesh = BoxMesh(new Vector3(1f, 2f, 1f));
                BoxCollider box = prefab.AddComponent<BoxCollider>();
                box.center = Vector3.up;
                box.size = new Vector3(1f, 2f, 1f);
            }
            else
            {
                // The MeshCollider has no mesh yet; it only works once a mesh is given to it.
                prefab.AddComponent<MeshCollider>();
            }
            if (component == nameof(LineElement))
            {
                Part("Bottom", prefab.transform, null);
            }
            if (component == nameof(AreaElement))
            {
                prefab.layer = 8;
            }
            // The component is found by name in MapElement's own namespace and assembly. For
            // example, "PointElement" resolves to that namespace plus ".PointElement". With
            // throwOnError set to true, a name that matches no type throws.
            var mapElement = (MapElement)prefab.AddComponent(typeof(MapElement).Assembly.GetType(typeof(MapElement).Namespace + "." + component, true));
            mapElement.SetData(element);
            return prefab;
        }

        /// <summary>The line tool's preview: its two ends and the stretch between them, as wide as the element.</summary>
        private static GameObject LineArrowPrefab(ElementData element, Transform holder)
        {
            Transform arrow = Part(element.name + " Preview", holder, null);
            var lineArrow = arrow.gameObject.AddComponent<LineArrow>();
            Mesh box = BoxMesh(Vector3.one);
            foreach (string part in new[] { "start", "end", "middle" })
            {
                Transform piece = Part(part, arrow, box);
                // The middle piece is the element's size wide, 0.2 high and 0 deep. The end pieces
                // are 0.3 cubes.
                piece.localScale = part == "middle" ? new Vector3(element.size, 0.2f, 0f) : Vector3.one * 0.3f;
                // This builds the field names: "_startLine", "_endLine" and "_middleCube" for the
                // transforms, and "_startMesh", "_endMesh" and "_middleMesh" for the renderers.
                SetGameField(lineArrow, "_" + part + (part == "middle" ? "Cube" : "Line"), piece);
                SetGameField(lineArrow, "_" + part + "Mesh", piece.GetComponent<MeshRenderer>());
            }
            // GetComponentsInChildren also returns the root's own Transform, so the whole arrow
            // moves to the Ignore Raycast layer.
            foreach (Transform piece in arrow.GetComponentsInChildren<Transform>())
            {
                piece.gameObject.layer = 2;
            }
            return arrow.gameObject;
        }

        /// <summary>A sound for each tool's change to the map (the AudioManager comes from "MainMenu").</summary>
        private static void BuildAudio(EditorTool[] tools)
        {
            var clip = new AudioClip { name = "Build", length = 1f };
            foreach (EditorTool tool in tools)
            {
                // Tools of these types get no ToolSFX. Every other tool gets one, and they all
                // share the single "Build" clip.
                if (tool is SelectionTool || tool is CutingTool || tool is MergingTool)
                {
                    continue;
                }
                var sfx = tool.gameObject.AddComponent<ToolSFX>();
                SetGameField(sfx, "_tool", tool);
                SetGameField(sfx, "_sfxClip", clip);
            }
        }

        /// <summary>A child object; with a mesh it shows it in a blank material of its own.</summary>
        private static Transform Part(string name, Transform parent, Mesh mesh)
        {
            var part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            // With worldPositionStays set to false, the child keeps an identity local transform
            // under its parent.
            part.transform.SetParent(parent, false);
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            // Each part gets a new material named after it, so no two parts share a material.
            part.GetComponent<MeshRenderer>().sharedMaterial = Blank(name);
            return part.transform;
        }

        private static Material Blank(string name) => new Material(Shader.Find("Standard")) { name = name };

        /// <summary>A box of the size standing on the origin, each face wound to face out.</summary>
        private static Mesh BoxMesh(Vector3 size)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (Vector3 normal in new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
            {
                // Side faces use up as u, and the top and bottom faces use right. v is their cross
                // product, so u and v span the face.
                Vector3 u = normal.y == 0f ? Vector3.up : Vector3.right;
                Vector3 v = Vector3.Cross(u, normal);
                // For size (1, 2, 1), the up face is centred at (0, 2, 0) and the down face at (0,
                // 0, 0), so the box stands on the origin. The left face is centred at (-0.5, 1,
                // 0).
                Vector3 centre = Vector3.Scale(normal + Vector3.up, size) * 0.5f;
                Vector3 halfU = Vector3.Scale(u, size) * 0.5f, halfV = Vector3.Scale(v, size) * 0.5f;
                int first = vertices.Count;
                // Each face adds four vertices of its own, giving 24 vertices and 36 triangle
                // indices in all. Because no face shares vertices, RecalculateNormals gives every
                // face flat normals.
                vertices.AddRange(new[] { centre - halfU - halfV, centre - halfU + halfV, centre + halfU + halfV, centre + halfU - halfV });
                triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
