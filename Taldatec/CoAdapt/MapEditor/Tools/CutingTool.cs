/*
 * Editor tool that splits an area element along a plane the user places with a CutIndicator.
 * SetElementToCut shows the indicator, highlights and focuses on the element and raises
 * OnCutingStarted; Update then moves the indicator under the mouse until a release or tap accepts
 * it. MakeObjectCut runs a fixed pipeline: it collects what stands on the element, takes the
 * element's size out of the map data, cuts its mesh with DynamicMeshCutter, swaps the element for
 * the resulting parts, gives each part a two-sided collider and the elements above it, and books
 * the parts into the map data before closing the tool.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DM = DynamicMeshCutter;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
    public class CutingTool : EditorTool
    {
        public delegate void CutingEvent();
        public event CutingEvent OnCutingStarted;
        public event CutingEvent OnCutingEnded;

        [SerializeField]
        private Transform _buildingParent = default;
        [SerializeField]
        private CutIndicator _cutIndicator = default;
        [SerializeField]
        private ObjectHighlighter _objectHighlighter = default;

        /// <summary>
        /// Set by SetElementToCut; MakeObjectCut and its steps read it.
        /// </summary>
        private AreaElement _elementToCut;

        private void OnDisable()
        {
            _cutIndicator.gameObject.SetActive(false);
            _objectHighlighter.DisableOutline();
        }

        private void Update()
        {
            HandleCutBehaviourMouse();
        }

        /// <summary>
        /// The indicator's placement is reset so each new cut starts over, and the camera centers
        /// on the element before OnCutingStarted is raised.
        /// </summary>
        public void SetElementToCut(AreaElement element)
        {
            _elementToCut = element;
            _cutIndicator.gameObject.SetActive(true);

            _cutIndicator.ResetPlacement();
            _cutIndicator.SetElement(element.gameObject);
            _cutIndicator.SwitchMaterial(element.gameObject);

            _objectHighlighter.ForceLastEnabled();
            _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.cyan);

            FindAnyObjectByType<CameraController>().FocusOnPosition(element.Center);

            OnCutingStarted?.Invoke();
        }

        /// <summary>
        /// The order matters: the collision helper and the element's Data are read before
        /// AddCutTarget destroys the AreaElement component, and parts must exist before colliders,
        /// helpers and data are attached to them.
        /// </summary>
        public void MakeObjectCut()
        {
            _cutIndicator.RevertMaterial();
            HandleElementsOnTop(out var elements);
            RemoveFromMapData(out var data);
            AddCutTarget(out var target);
            MakeObjectCut(target, out var cutedParts);
            RemoveTargets(cutedParts, out var parts);
            AddDoubleSidedCollider(parts);
            AddElementsOnTop(parts, elements, out var sizes);
            AddDataAndUpdate(parts, data, sizes);

            CloseCutTool();
        }

        /// <summary>
        /// Serves both after a cut and to cancel: restores the indicator's material, hides it and
        /// raises the usage-finished and OnCutingEnded events.
        /// </summary>
        public void CloseCutTool()
        {
            _cutIndicator.RevertMaterial();
            _cutIndicator.gameObject.SetActive(false);
            InvokeUsageFinishedEvent();
            OnCutingEnded?.Invoke();
        }

        public void ResetCurrentCut()
        {
            _cutIndicator.ResetPlacement();
        }

        /// <summary>
        /// Cutting has no cost.
        /// </summary>
        protected override float GetOperationCost()
        {
            return 0;
        }

        /// <summary>
        /// The position starts as the indicator's current one and is passed by ref, so the
        /// indicator stays put if the raycast helper leaves it unchanged.
        /// </summary>
        private void HandleCutBehaviourMouse()
        {
            if (IsMouseOverUI || _cutIndicator.FullyPlaced)
            {
                return;
            }

            Vector3 cutPosition = _cutIndicator.Position;
            GetRaycastedScreenPointPosition(Input.mousePosition, ref cutPosition);
            _cutIndicator.Position = cutPosition;
            CheckForMouseInput();
        }

        /// <summary>
        /// Touch counterpart: acts only when a tap has ended, placing the indicator at the first
        /// tap touch and accepting it at once.
        /// </summary>
        private void HandleCutBehaviourTouch(DigitalRubyShared.GestureRecognizer gesture)
        {
            if (_cutIndicator.FullyPlaced || !enabled || IsMouseOverUI)
            {
                return;
            }

            if (gesture.State == DigitalRubyShared.GestureRecognizerState.Ended)
            {
                Vector3 cutPosition = _cutIndicator.Position;
                GetRaycastedScreenPointPosition(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), ref cutPosition);
                _cutIndicator.Position = cutPosition;
                _cutIndicator.AcceptPosition();
            }
        }

        private void CheckForMouseInput()
        {
            // Each left-button release accepts the current indicator position.
            if (Input.GetMouseButtonUp(0))
            {
                _cutIndicator.AcceptPosition();
            }
        }

        /// <summary>
        /// Returns null when nothing stands on the element; otherwise returns those elements and
        /// adds each grid element's size to the map data, which AddDataAndUpdate later subtracts
        /// per part. The helper is removed either way, as each part gets a new one.
        /// </summary>
        private void HandleElementsOnTop(out List<MapElement> elements)
        {
            AreaColisionHelper helper = _elementToCut.GetComponent<AreaColisionHelper>();

            if (!helper.HasElementOnTop)
            {
                elements = null;

                Destroy(helper);
                return;
            }

            elements = helper.GetElementsOnTop;

            foreach (var e in helper.GridElements)
            {
                UpdateMapData(_elementToCut.Data, e.Size);
            }

            Destroy(helper);
        }

        /// <summary>
        /// Every part gets a fresh helper, even when nothing stood on the original. Each element
        /// goes to the part hit by a ray from 999 above it, and sizes sums, per part, only elements
        /// whose type is exactly GridElement.
        /// </summary>
        private void AddElementsOnTop(GameObject[] cutedParts, List<MapElement> elements, out float[] sizes)
        {
            sizes = new float[cutedParts.Length];
            AreaColisionHelper[] helpers = new AreaColisionHelper[cutedParts.Length];
            for (int i = 0; i < cutedParts.Length; i++)
            {
                helpers[i] = cutedParts[i].AddComponent<AreaColisionHelper>();
            }

            if (elements == null)
            {
                return;
            }

            for (int i = 0; i < elements.Count; i++)
            {
                // A miss throws; a hit on a collider that is not one of the parts leaves index at
                // -1, which throws on the helpers lookup.
                if (!Physics.Raycast(elements[i].Position + Vector3.up * 999, Vector3.down, out RaycastHit hit, 1000, (int)LayerMaskBase.AreaElementLayerMask))
                {
                    throw new System.EntryPointNotFoundException();
                }
                int index = System.Array.FindIndex(cutedParts, (part) => { return part == hit.collider.gameObject; });
                helpers[index].AddElementOnTop(elements[i]);

                if (typeof(GridElement) == elements[i].GetType())
                {
                    sizes[index] += elements[i].Size;
                }
            }
        }

        private void RemoveFromMapData(out ElementData data)
        {
            // The size is taken out with a negative amount while the component still exists; the
            // data object is kept for the parts.
            UpdateMapData(_elementToCut.Data, -_elementToCut.Size);
            data = _elementToCut.Data;
        }

        private void AddCutTarget(out DM.MeshTarget target)
        {
            //add cut target element
            target = _elementToCut.gameObject.AddComponent<DM.MeshTarget>();
            // Two slots, one per side of the cut, both left false; parts get their colliders in
            // AddDoubleSidedCollider.
            target.CreateMeshCollider = new bool[2];
            target.CreateRigidbody = new bool[2];
            target.SeparateMeshes = true;
            target.ApplyTranslation = false;
            target.GameobjectRoot = target.gameObject;


            // Destroys only the AreaElement component; the GameObject stays as the cut target.
            Destroy(_elementToCut);
        }

        private void MakeObjectCut(DM.MeshTarget target, out DM.MeshTarget[] cutedParts)
        {
            // Material and layer are read before the target object is destroyed so the parts can
            // be given them.
            var material = target.GetComponent<MeshRenderer>().material;
            int layer = target.gameObject.layer;
            var cutInfo = DM.CutterBehaviour.GenerateCutInfo(target, _cutIndicator.CutWorldPosition, _cutIndicator.PlaneNormal);
            var createdMeshes = new DM.MeshCutting().Cut(ref cutInfo);

            cutInfo.CreatedMeshes = createdMeshes;
            // With no created meshes the array is empty and the later steps do nothing.
            cutedParts = new DM.MeshTarget[createdMeshes?.Length ?? 0];
            if (createdMeshes != null)
            {
                var data = DM.MeshCreation.CreateObjects(cutInfo, material, 1);
                // Destroy is deferred to the end of the frame, so the collider is disabled at once
                // to keep this frame's element-on-top raycasts from hitting the old mesh.
                target.GetComponent<MeshCollider>().enabled = false;
                Destroy(target.gameObject);
                for (int i = 0; i < data.CreatedTargets.Length; i++)
                {
                    cutedParts[i] = data.CreatedTargets[i];
                    cutedParts[i].gameObject.layer = layer;
                }
            }
        }

        private void RemoveTargets(DM.MeshTarget[] cutedTargets, out GameObject[] cutedParts)
        {
            cutedParts = new GameObject[cutedTargets.Length];
            for (int i = 0; i < cutedTargets.Length; i++)
            {
                cutedParts[i] = cutedTargets[i].gameObject;

                var parent = cutedParts[i].transform.parent;
                // The part moves under _buildingParent before its old parent is destroyed, since
                // destroying the parent would take the part with it.
                cutedParts[i].transform.parent = _buildingParent;
                Destroy(parent.gameObject);
                Destroy(cutedTargets[i]);
            }
        }

        private void AddDoubleSidedCollider(GameObject[] cutedParts)
        {
            for (int i = 0; i < cutedParts.Length; i++)
            {
                cutedParts[i].AddComponent<MeshCollider>().sharedMesh = cutedParts[i].GetComponent<MeshFilter>().sharedMesh.MakeDoubleSided();
            }
        }

        /// <summary>
        /// Each part takes the original data and adds its own size minus the grid-element sizes on
        /// it: a part of size 6 carrying grid elements of size 2 adds 4.
        /// </summary>
        private void AddDataAndUpdate(GameObject[] cutedParts, ElementData data, float[] sizes)
        {
            for (int i = 0; i < cutedParts.Length; i++)
            {
                AreaElement e = cutedParts[i].GetComponent<AreaElement>();
                e.SetData(data);
                UpdateMapData(e.Data, e.Size - sizes[i]);
                e.FinishConstruction();
            }
        }
    }
}
