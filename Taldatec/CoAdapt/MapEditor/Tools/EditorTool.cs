/*
 * Base class for the map editor tools. It holds the map and general data, stores the
 * blocked-reason key that subclasses set, and wraps MapData calls for quantity, existence grid and
 * log grid updates. Operations go through a TimedAction hook that by default runs the action at
 * once, and a FloatAction clock that by default returns zero; callers can swap in both through the
 * setters. The object-parameter overloads unpack the Tuple arguments built for queued timer
 * operations. Screen raycasts against the ground and selectable layers, gold checks and UI-focus
 * detection are shared here too.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DigitalRubyShared;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Utilities;
using Taldatec.CoAdapt.Data.MapElements;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
    public abstract class EditorTool : MonoBehaviour
    {
        public enum ActionBlockedReasonKey 
        {
            none,
            CollisionDetected,
            WrongLayer,
            NotEnoughGold,
            EqualObjectDetected,
            CantRemoveBuildings,
            HasObjectOnTop,
            UnderConstruction,
            ParentUnderConstruction,
            CantRemoveGround,
        }

        public delegate void ToolUsageFinishedEvent();
        /// <summary>
        /// difference is a signed quantity change; DemolishTool passes negative sizes for removals.
        /// </summary>
        public delegate void MapDataUpdatedEvent(ElementData elementData, float difference);

        public event ToolUsageFinishedEvent OnToolUsageFinished;

        public event MapDataUpdatedEvent OnMapDataUpdated;

        /// <summary>
        /// Compares the focused object's layer with 5; the -1 returned when nothing is focused
        /// makes this false.
        /// </summary>
        public bool IsMouseOverUI => GetCurrentFocusedObjectLayer() == 5;

        public float OperationCost => GetOperationCost();

        public ActionBlockedReasonKey OperationBlockedReasonKey => _blockedReasonKey;

        protected Vector2 OffsetWorldBoundMin => Vector2.zero;

        /// <summary>
        /// Returns zero until SetTimerQuestionAction supplies another clock.
        /// </summary>
        protected float CurrentTime => _getTimeAction.Invoke();

        [SerializeField] protected MapData _mapData;
        [SerializeField] private GeneralData _generalData;
        [SerializeField] private GameObject _gridElement;
        [SerializeField] private LayerMask _groundMask;
        [SerializeField] protected GestureRecognizerManager _gestureRecognizer;

        protected ActionBlockedReasonKey _blockedReasonKey;

        private TimedAction _timedBehaviourAction;
        private FloatAction _getTimeAction;


        protected abstract float GetOperationCost();

        /// <summary>
        /// Defaults are filled in only when still null, so an action set before Awake is kept.
        /// </summary>
        private void Awake()
        {
            if (_timedBehaviourAction == null)
                _timedBehaviourAction = new TimedAction(InvokeOperationImmidiete);
            if (_getTimeAction == null)
                _getTimeAction = new FloatAction(ReturnZero);
        }

        protected Vector2 GetWorldBoundSize => _mapData.WorldSize;

        /// <summary>
        /// Showing or hiding _gridElement goes with the enabled flag, and disabling the component
        /// also stops its Update.
        /// </summary>
        public void EnableEditorTool()
        {
            if(_gridElement != null)
                _gridElement.SetActive(true);
            enabled = true;
        }

        public void DisableEditorTool()
        {
            if (_gridElement != null)
                _gridElement.SetActive(false);
            enabled = false;
        }

        #region Protected Methods
        protected void UpdateMapData(ElementData element, float size)
        {
            _mapData.UpdateElementQuantity(element, size, false);
        }

        public void SetTimedBehaviourAction(TimedAction action)
        {
            _timedBehaviourAction = action;
        }

        protected void AddToExistanceGrid(Vector2Int[] squares, ElementData data)
        {
            _mapData.AddToExistanceGrid(squares, data);
        }

        public void SetTimerQuestionAction(FloatAction action)
        {
            _getTimeAction = action;
        }

        /// <summary>
        /// With the default action the operation runs immediately and duration is ignored.
        /// </summary>
        protected void EnqueueTimerOperation(float duration, ActionEvent timerAction, object parameters = null)
        {
            _timedBehaviourAction.Invoke(duration, timerAction, parameters);
        }

        /// <summary>
        /// parameters must be a Tuple&lt;ElementData, float&gt;; any other type throws
        /// InvalidCastException on the cast.
        /// </summary>
        protected void UpdateMapData(object parameters)
        {
            UpdateMapData(((Tuple<ElementData, float>)parameters).Item1, ((Tuple<ElementData, float>)parameters).Item2);
        }

        protected void RemoveFromExistanceGrid(Vector2Int[] squares, ElementData data)
        {
            _mapData.RemoveFromExistanceGrid(squares, data);
        }

        protected void AddToExistanceGrid(object parameters)
        {
            AddToExistanceGrid(((Tuple<Vector2Int[], ElementData>)parameters).Item1, ((Tuple<Vector2Int[], ElementData>)parameters).Item2);
        }

        protected void RemoveFromExistanceGrid(object parameters)
        {
            RemoveFromExistanceGrid(((Tuple<Vector2Int[], ElementData>)parameters).Item1, ((Tuple<Vector2Int[], ElementData>)parameters).Item2);
        }

        protected void UpdateExistanceGrid(object parameters)
        {
            UpdateExistanceGrid((Vector2Int[])parameters);
        }

        protected void UpdateExistanceGrid(Vector2Int[] squares)
        {
            _mapData.UpdateSquares(squares);
        }

        protected void AddToExistanceGridDelayed(MapElement element)
        {
            _mapData.StartCoroutine(AddToExistaneGridDelayed(element));
        }

        /// <summary>
        /// Waits two frames and then queues the add with the element's BuildTime. It runs as a
        /// coroutine on _mapData, so it goes on even if this tool is disabled.
        /// </summary>
        private IEnumerator AddToExistaneGridDelayed(MapElement element)
        {
            yield return null; //give time for the collision helper to update
            yield return null; //give time for the collision helper to update
            EnqueueTimerOperation(element.BuildTime, AddToExistanceGrid, new Tuple<Vector2Int[], ElementData>(element.GetModifiedCells(), element.Data));
        }

        protected void UpdateLogGrid(Vector2Int[] squares, ID id)
        {
            _mapData.UpdateLogGrid(squares, id);
        }

        protected void RemoveFromLogGrid(Vector2Int[] squares, ID id)
        {
            _mapData.RemoveFromLogGrid(squares, id);
        }

        protected void UpdateLogGrid(object parameters)
        {
            UpdateLogGrid(((Tuple<Vector2Int[], ElementData>)parameters).Item1, ((Tuple<Vector2Int[], ElementData>)parameters).Item2.elementID);
        }

        protected void RemoveFromLogGrid(object parameters)
        {
            RemoveFromLogGrid(((Tuple<Vector2Int[], ElementData>)parameters).Item1, ((Tuple<Vector2Int[], ElementData>)parameters).Item2.elementID);
        }

        protected void InvokeEventForGeralDataUpdate(ElementData element, float difference)
        {
            OnMapDataUpdated?.Invoke(element, difference);
        }
        protected void BlockReason(ActionBlockedReasonKey reason)
        {
            _blockedReasonKey = reason;
        }

        /// <summary>
        /// Casts up to 500 units against the ground mask, then sphere-casts down up to 20 units
        /// from the hit to settle on the ground below, and clamps the result into the world. On a
        /// miss raycastedPosition is left as it was, which is why it is passed by ref.
        /// </summary>
        protected void GetRaycastedScreenPointPosition(Vector3 point, ref Vector3 raycastedPosition)
        {
            if (Physics.Raycast(UnityEngine.Camera.main.ScreenPointToRay(point), out RaycastHit hit, 500, _groundMask))
            {
                if (Physics.SphereCast(hit.point, 0.1f, Vector3.down, out RaycastHit downHit, 20, _groundMask))
                        hit.point = downHit.point;
                raycastedPosition = ClampInWorldBounds(hit.point);
            }
        }

        /// <summary>
        /// Sets raycastedObject to null when nothing on the selectable mask is hit within 500
        /// units.
        /// </summary>
        protected void GetRaycastedObject(Vector3 screenPoint, out GameObject raycastedObject)
        {
            if (Physics.Raycast(UnityEngine.Camera.main.ScreenPointToRay(screenPoint), out RaycastHit hit, 500, (int)LayerMaskBase.SelectableMask))
            {
                raycastedObject = hit.collider.gameObject;
                return;
            }
            raycastedObject = null;
        }

        /// <summary>
        /// The cost is rounded up before the check, so 2.1 needs 3.
        /// </summary>
        protected bool HasEnoughGold(float value)
        {
            return _generalData.HasEnoughMoneyForOperation(Mathf.CeilToInt(value));
        }

        protected void InvokeUsageFinishedEvent()
        {
            OnToolUsageFinished?.Invoke();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// x is clamped to 0..WorldSize.x and z to 0..WorldSize.y, with y untouched. Example:
        /// WorldSize (100,80) turns (120,5,-3) into (100,5,0).
        /// </summary>
        private Vector3 ClampInWorldBounds(Vector3 position)
        {
            return new Vector3(
                UnityEngine.Mathf.Clamp(position.x, 0, _mapData.WorldSize.x),
                position.y,
                UnityEngine.Mathf.Clamp(position.z, 0, _mapData.WorldSize.y));
        }

        private void InvokeOperationImmidiete(float duration, ActionEvent action, object parameters)
        {
            action.Invoke(parameters);
        }

        private float ReturnZero()
        {
            return 0;
        }

        private int GetCurrentFocusedObjectLayer()
        {
            // The direct cast throws if the current input module is another type; a missing module
            // or no focused object gives -1.
            StandaloneInputModuleWithFocusGO inputModule = (StandaloneInputModuleWithFocusGO)EventSystem.current.currentInputModule;
            if (inputModule == null || inputModule.CurrentFocusedGameObject == null)
                return -1;
            return inputModule.CurrentFocusedGameObject.layer;
        }
        #endregion
        /// <summary>
        /// ActionEvent is the step a TimedAction runs after its delay, and FloatAction supplies the
        /// current time.
        /// </summary>
        public delegate void ActionEvent(object parameters);
        public delegate void TimedAction(float delay, ActionEvent action, object parameters);
        public delegate float FloatAction();
    }
}
