/*
 * Lets the player demolish map elements in the editor. Each frame a mouse ray picks a selectable
 * object, the hovered MapElement is outlined, and a chain of checks decides whether it may be
 * removed; a left click then removes it. Hover changes and the removable flag are sent through
 * OnElementHovered and OnCanRemoveChanged, while the first failing check is recorded with
 * BlockReason in the base tool. Removal keeps map quantities, existence grid and log grid in step
 * with the scene. Removing an AreaElement swaps it for a copy of _groundPrefab and hands the
 * surviving elements on top to the new ground's collision helper. _hoveredElement is the state
 * every check and removal step reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DigitalRubyShared;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
    public class DemolishTool : EditorTool
    {
        public delegate void ElementHoveredEvent(MapElement elementHovered);
        public delegate void CanRemoveEvent(bool canRemove);
        public event ElementHoveredEvent OnElementHovered;
        public event CanRemoveEvent OnCanRemoveChanged;

        [SerializeField] private GameObject _groundPrefab;
        [SerializeField] private ObjectHighlighter _objectHighlighter;

        protected MapElement _hoveredElement;

        private bool _canRemove;
        /// <summary>
        /// The setter raises OnCanRemoveChanged only when the value actually flips, so assigning
        /// the same result every frame does not repeat the event.
        /// </summary>
        public bool CanRemoveCurrent
        {
            get => _canRemove;
            private set
            {
                if (_canRemove != value)
                {
                    _canRemove = value;
                    OnCanRemoveChanged?.Invoke(value);
                }
            }
        }

        private bool DemolishInput => Input.GetMouseButtonDown(0);
        /// <summary>
        /// Both checks compare the exact runtime type, so a subclass of GridElement or AreaElement
        /// counts as neither. Both dereference _hoveredElement, so it must be non-null when they
        /// are read.
        /// </summary>
        private bool IsCarvingElement => _hoveredElement.GetType() == typeof(GridElement); 
        private bool IsElementBase => _hoveredElement.GetType() == typeof(AreaElement);

        /// <summary>
        /// Clearing the hover and outline here means a re-enabled tool starts with nothing selected
        /// and no stale outline stays on screen.
        /// </summary>
        private void OnDisable()
        {
            _hoveredElement = null;
            HighlightElement(null, false);
        }

        private void Update()
        {
            HandleDemolishMouse();
        }

        /// <summary>
        /// Skips CheckIfCanRemove and the gold check entirely and runs the full removal, which
        /// destroys the element and clears the hover; element must not be null.
        /// </summary>
        public virtual void ForceRemoveElement(MapElement element)
        {
            _hoveredElement = element;
            RemoveCurrentElement();
        }

        /// <summary>
        /// Cost is 0 with no hover or an element that cannot be removed. A PointElement scales by
        /// its Size, for example DemolishCost 5 and Size 3 give 15; any other type pays the flat
        /// DemolishCost.
        /// </summary>
        protected override float GetOperationCost()
        {
            if (_hoveredElement == null || !_hoveredElement.CanBeRemoved)
                return 0;
            if (_hoveredElement.GetType() == typeof(PointElement))
                return _hoveredElement.Data.DemolishCost * _hoveredElement.Size;
            return _hoveredElement.Data.DemolishCost;
        }

        #region Update Methon Calls
        /// <summary>
        /// CheckIfObjectChanged already sets CanRemoveCurrent when the hover changes, but it is
        /// recomputed here every frame so that changes such as the gold balance show up while the
        /// pointer stays still.
        /// </summary>
        private void HandleDemolishMouse()
        {
            if (IsMouseOverUI)
                return;
            GetRaycastedObject(Input.mousePosition, out GameObject raycastedObject);
            CheckIfObjectChanged(raycastedObject);
            CanRemoveCurrent = CheckIfCanRemove();

            if (CanRemoveCurrent)
                CheckForDemolishCommand();
        }

        /// <summary>
        /// On a tap, the first tap on a new element only selects and outlines it. Only a second tap
        /// on the same element (objectChanged false) removes it. The position comes from the first
        /// tap touch.
        /// </summary>
        private void HandleDemolishTouch(GestureRecognizer gesture)
        {
            // Gesture callbacks still reach a disabled component, unlike Update, so this guard
            // stops a disabled tool from acting on taps.
            if (!enabled)
                return;

            if (gesture.State == GestureRecognizerState.Ended && !IsMouseOverUI)
            {
                GetRaycastedObject(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), out GameObject raycastedObject);
                bool objectChanged = CheckIfObjectChanged(raycastedObject);
                CanRemoveCurrent = CheckIfCanRemove();
                if (CanRemoveCurrent && !objectChanged)
                    RemoveCurrentElement();
            }
        }
        #endregion

        //If current Highlighted has changed, follow change. If change is null, stop highlighting!
        private bool CheckIfObjectChanged(GameObject raycastedObject)
        {
            // Returns true only when a different element became hovered; the same object returns
            // false without touching the outline.
            if (_hoveredElement != null && raycastedObject == _hoveredElement.gameObject)
                return false;
            if (_hoveredElement != null)
                HighlightElement(_hoveredElement, false);
            
            _hoveredElement = null;
            // TryGetComponent writes straight into _hoveredElement, which stays null when the hit
            // object has no MapElement.
            if (raycastedObject == null || !raycastedObject.TryGetComponent(out _hoveredElement))
            {
                CanRemoveCurrent = false;
                OnElementHovered?.Invoke(null);
                return false;
            }

            HighlightElement(_hoveredElement, true);
            CanRemoveCurrent = CheckIfCanRemove();
            OnElementHovered?.Invoke(_hoveredElement);

            return true;
        }

        private void CheckForDemolishCommand()
        {
            if (_hoveredElement == null || !_hoveredElement.CanBeRemoved)
                return;

            if (DemolishInput)
                RemoveCurrentElement();
        }

        /// <summary>
        /// Each check runs only if the previous ones passed, so the recorded block reason is the
        /// first failure in this order: gold, items on top, building, ground or construction.
        /// HasItemsOnTop returns false with no hover, so a null hover falls through to
        /// CheckForBuilding, which records none. The outline colour is set from the final result.
        /// </summary>
        protected virtual bool CheckIfCanRemove()
        {
            bool gotResources = HasEnoughGold(OperationCost);
            if(gotResources)
                gotResources = !HasItemsOnTop();
            else
                BlockReason(ActionBlockedReasonKey.NotEnoughGold);

            if(gotResources)
                gotResources = CheckForBuilding();

            if (gotResources)
                gotResources = CheckForUnderConstruction();

            SetOutlineColor(gotResources);

            return gotResources;
        }

        private void SetOutlineColor(bool canRemove)
        {
            if(_hoveredElement == null)
                return;
            // The outline is green only when the element itself allows removal and every check
            // passed; otherwise it is red.
            _objectHighlighter.SetOutlineColor(_hoveredElement.CanBeRemoved && canRemove ? 
                Camera.OutlineRenderer.OutlineColor.green : Camera.OutlineRenderer.OutlineColor.red);
        }
        
        private bool CheckForBuilding()
        {
            if (_hoveredElement == null)
            {
                BlockReason(ActionBlockedReasonKey.none);
                return false;
            }
            if (_hoveredElement.GetType() == typeof(BuildingElement))
            {
                BlockReason(ActionBlockedReasonKey.CantRemoveBuildings);
                return false;
            }
            return true;
        }

        private bool CheckForUnderConstruction()
        {
            if (_hoveredElement == null)
            {
                BlockReason(ActionBlockedReasonKey.none);
                return false;
            }
            // An area tagged "Ground" is refused before the construction state is looked at, so
            // ground reports CantRemoveGround rather than UnderConstruction.
            if (IsElementBase && _hoveredElement.gameObject.CompareTag("Ground"))
            {
                BlockReason(ActionBlockedReasonKey.CantRemoveGround);
                return false;
            }
            if (!_hoveredElement.CanBeRemoved)
            {
                BlockReason(ActionBlockedReasonKey.UnderConstruction);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For non-area elements, the quantity drops by Size, the element is detached from the area
        /// helpers beneath it, and its cells are removed from both grids. For an AreaElement,
        /// HandleRecursiveRemoval does the quantity work and ReplaceWithDirt creates the ground.
        /// The cells are then refreshed and the log grid is overwritten with the new ground's ID.
        /// FinalizeRemoval runs last, so the old element's cells can still be read here.
        /// </summary>
        private void RemoveCurrentElement()
        {
            if (!IsElementBase)
            {
                UpdateMapData(_hoveredElement.Data, -_hoveredElement.Size);
                InvokeEventForGeralDataUpdate(_hoveredElement.Data, -_hoveredElement.Size);
            }

            if (IsCarvingElement)
                HandleCarvingCheck();
            else if (!IsElementBase)
                RemoveFromCollisionHelpers();

            if (IsElementBase)
            { 
                HandleRecursiveRemoval();
                AreaElement newDirt = ReplaceWithDirt();

                UpdateExistanceGrid(_hoveredElement.GetModifiedCells());
                UpdateLogGrid(_hoveredElement.GetModifiedCellsDiscrete(), newDirt.Data.elementID);
            }
            else
            {
                RemoveFromExistanceGrid(_hoveredElement.GetModifiedCells(), _hoveredElement.Data);
                RemoveFromLogGrid(_hoveredElement.GetModifiedCellsDiscrete(), _hoveredElement.Data.elementID);
            }

            FinalizeRemoval();
        }

        /// <summary>
        /// Detaches the grid element from every area element found under it, so those helpers no
        /// longer count it as on top.
        /// </summary>
        private void HandleCarvingCheck()
        {
            GetElementBase(out List<AreaElement> areaElement);
            if (areaElement == null)
                return;
            for (int i = 0; i < areaElement.Count; i++)
                areaElement[i].GetComponent<AreaColisionHelper>().RemoveElement(_hoveredElement);
        }

        /// <summary>
        /// Only an AreaElement can be blocked here. It blocks when its helper reports elements that
        /// cannot be placed on the ground prefab's tag, meaning they could not stay once the area
        /// turns into ground.
        /// </summary>
        private bool HasItemsOnTop()
        {
            if (_hoveredElement == null)
            {
                BlockReason(ActionBlockedReasonKey.none);
                return false;
            }

            if (!IsElementBase)
                return false;

            // The out list is not used; only the bool result matters.
            if (_hoveredElement.GetComponent<AreaColisionHelper>().HasElementWhichCantBePlacedOnTag(_groundPrefab.tag, out List<MapElement> elements))
            {
                BlockReason(ActionBlockedReasonKey.HasObjectOnTop);
                return true;
            }

            return false;
        }

        private void RemoveFromCollisionHelpers()
        {
            GetElementBase(out List<AreaElement> areaElements);
            foreach (AreaElement element in areaElements)
                element.GetComponent<AreaColisionHelper>().RemoveElement(_hoveredElement);
        }

        /// <summary>
        /// Takes down on-top elements that the ground tag does not allow, adding their sizes
        /// together with the allowed carving sizes. Example: an area of Size 10 with disallowed
        /// elements of sizes 2 and 1 and allowed carving of size 3 gives 6, so the map quantity
        /// changes by -10+6 = -4, while the event still reports -10.
        /// </summary>
        private void HandleRecursiveRemoval()
        {
            AreaColisionHelper areaColisionHelper = _hoveredElement.GetComponent<AreaColisionHelper>();
            float recursiveHelperSize = 0;
            if (areaColisionHelper.HasElementOnTop)
            {
                if (areaColisionHelper.HasElementWhichCantBePlacedOnTag(_groundPrefab.tag, out List<MapElement> notAllowedElements)) 
                {
                    foreach (MapElement element in notAllowedElements)
                    {
                        recursiveHelperSize += element.Size;
                        UpdateMapData(element.Data, -element.Size);
                        InvokeEventForGeralDataUpdate(element.Data, -element.Size);
                        RemoveFromExistanceGrid(element.GetModifiedCells(), element.Data);
                        areaColisionHelper.RemoveElement(element);
                        // Destroy takes effect at the end of the frame, so the loop can go on
                        // reading the element.
                        Destroy(element.gameObject);
                    }
                }
                recursiveHelperSize += areaColisionHelper.AllowedCarvingElementsSize(_groundPrefab.tag);
            }

            UpdateMapData(_hoveredElement.Data, -_hoveredElement.Size + recursiveHelperSize);
            InvokeEventForGeralDataUpdate(_hoveredElement.Data, -_hoveredElement.Size);
        }

        /// <summary>
        /// The new ground shares the old mesh for rendering and collision, takes the same parent
        /// and transform, and has its construction finished at once. The elements on top must be
        /// handed to the new helper before CarvingElementsSize is read. Example: Size 10 with
        /// carving 3 adds 7 to the ground quantity.
        /// </summary>
        private AreaElement ReplaceWithDirt()
        {
            GameObject newDirt = Instantiate(_groundPrefab, _hoveredElement.transform.parent);
            newDirt.GetComponent<MeshFilter>().sharedMesh = _hoveredElement.GetComponent<MeshFilter>().sharedMesh;
            newDirt.GetComponent<MeshCollider>().sharedMesh = _hoveredElement.GetComponent<MeshCollider>().sharedMesh;
            newDirt.transform.CopyTransform(_hoveredElement.transform);
            AreaElement newDirtAreaElement = newDirt.GetComponent<AreaElement>();
            newDirtAreaElement.FinishConstruction(null);

            AreaColisionHelper previousHelper = _hoveredElement.GetComponent<AreaColisionHelper>();
            AreaColisionHelper newHelper = newDirtAreaElement.gameObject.AddComponent<AreaColisionHelper>();
            newHelper.AddElementOnTop(previousHelper.GetElementsOnTop);
            UpdateMapData(newDirtAreaElement.Data, newDirtAreaElement.Size - newHelper.CarvingElementsSize());
            return newDirtAreaElement;
        }

        /// <summary>
        /// The element is ignored when switching off, so null is accepted there; highlighting needs
        /// a non-null element.
        /// </summary>
        private void HighlightElement(MapElement element, bool isHighlighted)
        {
            if (isHighlighted)
                _objectHighlighter.OutlineObject(element.gameObject);
            else
                _objectHighlighter.DisableOutline();
        }

        /// <summary>
        /// Clearing _hoveredElement after the destroy means the next CheckIfObjectChanged treats
        /// any hit as a new hover.
        /// </summary>
        private void FinalizeRemoval()
        {
            Destroy(_hoveredElement.gameObject);
            HighlightElement(null, false);
            _hoveredElement = null;
        }

        /// <summary>
        /// Halves a 2D footprint into box half extents with a fixed vertical half extent of 1, for
        /// example (4,6) becomes (2,1,3).
        /// </summary>
        Vector3 BoundsToColliderExtents(Vector2 bounds)
        {
            return new Vector3(bounds.x / 2, 1, bounds.y / 2);
        }

        /// <summary>
        /// Overlaps a thin vertical box at the element's position and rotation: 0.1 half extent
        /// horizontally and 100.1 vertically, on the area element layer. It throws when nothing
        /// overlaps, and it skips colliders without an AreaElement, so the list can still come back
        /// empty.
        /// </summary>
        private void GetElementBase(out List<AreaElement> areaElements)
        {
            areaElements = new List<AreaElement>();
            Collider[] elementColliders
                = Physics.OverlapBox(_hoveredElement.Position, Vector3.one * 0.1f + Vector3.up * 100, _hoveredElement.transform.rotation, (int)LayerMaskBase.AreaElementLayerMask);
            if (elementColliders.Length == 0)
                throw new DataMisalignedException($"Grid element exists without Area Element object");
            foreach (Collider collider in elementColliders)
            {
                if (collider.TryGetComponent(out AreaElement newAreaElement))
                    areaElements.Add(newAreaElement);
            }
        }

        /// <summary>
        /// Exactly one area returns the hovered element's full Size; zero areas or more than one
        /// throw.
        /// </summary>
        private float[] CalculateCommonPartAreas(List<AreaElement> elements)
        {
            if (elements.Count == 1)
                return new float[] { _hoveredElement.Size };

            if (elements.Count == 0)
                throw new InvalidOperationException($"Grid element exists without area element object");

            throw new InvalidOperationException($"Grid element exist on two different Area Element objects, should not occur right now");
        }
    }
}
