/*
 * Drives a camera rig from mouse input each frame. The right button rotates, the middle button
 * drags, scrolling changes the target zoom, and holding the pointer at a screen edge pans. Update
 * reads input first, setting a state and recording the pointer position where that state began.
 * HandleState then applies rotation or drag as an offset from that recorded start, so the
 * committed angles and drag origin are shared across several methods. Height and zoom ease toward
 * targets every frame, positions are clamped inside the map minus a margin, and sensitivities
 * follow game settings. Touch handlers compute the same kinds of changes from gesture recognizers.
 */
using DigitalRubyShared;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.Camera
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private MapData _mapData;
        [SerializeField] private Transform _cameraHolderTransform;
        [SerializeField] private Transform _heightParentTransform;
        [SerializeField] private Transform _virtualCameraTransform;
        [SerializeField] private float _distFromGround;
        [SerializeField] private GameObject _outlineCamera;
        [SerializeField] private GameObject _outlineDisplayer;
        [SerializeField] private GestureRecognizerManager _gestureRecognizer;
        
        /// <summary>
        /// Multiplier applied in MouseToAxis; replaced from settings in Awake and whenever the
        /// settings change.
        /// </summary>
        private Vector2 _cameraRotationSpeed = new Vector2(0.1f, 0.1f);
        /// <summary>
        /// Pitch limits in degrees (minimum, maximum) used by ClampWithCurrent.
        /// </summary>
        private Vector2 _cameraXAngleSpan = new Vector2(-25.0f, 50.0f);
        /// <summary>
        /// Margin kept from each map edge; with a world width of 200 the holder's x stays within
        /// 25..175.
        /// </summary>
        private Vector2 _worldBoundsOffset = new Vector2(25.0f, 25.0f);
        private float _cameraMoveSpeed = 0.01f;
        private Vector2 _zoomSpan = new Vector2(0f, 120f);
        /// <summary>
        /// Desired camera distance. HandleCameraZoom eases the camera's local z toward its
        /// negative, and MouseToWorld and edge panning scale their speed by it.
        /// </summary>
        private float _targetZoom = 40f;
        private float _cameraZoomSensitivity = 1f;
        
        private State _cameraState = State.normal;

        /// <summary>
        /// Pointer position when rotation or drag began; the whole offset from it drives the
        /// gesture, rather than per-frame deltas.
        /// </summary>
        private Vector3 _stateStartMousePosition;
        /// <summary>
        /// Committed rotation. During a right-button drag the live rotation is rebuilt from this
        /// value plus the pointer offset, and is only written back in SaveCameraRotation.
        /// </summary>
        private Vector3 _currentEulerAngles;
        /// <summary>
        /// Base that ClampWithCurrentPos adds offsets to. In normal state UpdateCameraPosition
        /// refreshes it every frame, so edge panning adds to the current position.
        /// </summary>
        private Vector3 _startDragPosition;

        private float _targetYPosition;

        /// <summary>
        /// Seconds the pointer has stayed in an edge zone; reset when it leaves or a gesture ends.
        /// </summary>
        private float _edgeTime = 0f;
        public delegate void CameraEvent();
        public event CameraEvent OnCameraMoved;
        public event CameraEvent OnCameraRotated;
        public event CameraEvent OnCameraZoomed;

        public float CurrentZoom => _targetZoom;
        public Vector3 EulerAngles => _currentEulerAngles;

        private void Awake()
        {
            // Subscribing here lets later settings changes update the sensitivities; the lines
            // below copy the current values once.
            GameSettingsManager.Instance.OnGameSettingsChanged += SetParametersFromSettings;
            _cameraMoveSpeed = GameSettingsManager.Instance.CameraMoveSensitivity;
            _cameraRotationSpeed = Vector2.one * GameSettingsManager.Instance.CameraRotateSensitivity;
            _cameraZoomSensitivity = GameSettingsManager.Instance.CameraZoomSensitivity;
        }

        void Update()
        {
            // Input runs first so a state entered this frame is handled in the same frame.
            HandleMouseInput();
            HandleState();
            HandleCameraYPosition();
            HandleCameraZoom();
        }

        public void SetOutlineEnabled(bool enabled)
        {
            if (_outlineCamera != null)
            {
                _outlineCamera.SetActive(enabled);
            }
            
            if (_outlineDisplayer != null)
            {
                _outlineDisplayer.SetActive(enabled);
            }
        }

        public void FocusOnPosition(Vector3 position)
        {
            
        }

        public void CameraTopDownRotation()
        {
            _cameraHolderTransform.rotation = Quaternion.Euler(new Vector3(50, 0, 0));
            _currentEulerAngles = _cameraHolderTransform.rotation.eulerAngles;
            OnCameraRotated?.Invoke();
        }
        
        public void CameraPerspectiveRotation()
        {
            _cameraHolderTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            _currentEulerAngles = _cameraHolderTransform.rotation.eulerAngles;
            OnCameraRotated?.Invoke();
        }
        
        private void HandleCameraYPosition()
        {
            // Casts up to 20 units straight down from the height parent against every layer (mask
            // -1).
            if (Physics.Raycast(_heightParentTransform.position, Vector3.down, out var hit, 20f, -1))
            {
                _targetYPosition = hit.point.y + _distFromGround;
            }
            else
            {
                // With no ground within reach, the target falls back to a fixed height of 10.
                _targetYPosition = 10f;
            }
            
            // Moves 5 × deltaTime of the remaining gap each frame; at 60 fps with a gap of 6 the
            // step is 0.5, so the approach slows as it nears the target.
            _heightParentTransform.localPosition +=
                Vector3.up * (_targetYPosition - _heightParentTransform.localPosition.y) * Time.deltaTime * 5f;
        }
        
        private void HandleCameraZoom()
        {
            // The target local z is -_targetZoom: with z = -30 and zoom 40, the factor is 10 and z
            // moves toward -40 by 10 × deltaTime × 5.
            _virtualCameraTransform.localPosition +=
                -Vector3.forward * (_virtualCameraTransform.localPosition.z + _targetZoom) * Time.deltaTime * 5f;
        }

        private void HandleMouseInput()
        {
            if (RotationStartInput)
            {
                InitializeRotation();
            }

            if (DragStartInput)
            {
                 InitializeDrag();
            }

            // End checks only fire in the matching state, so releasing the right button during a
            // drag does not end the drag.
            if (RotationEndInput)
            {
                ReturnToDefaultState();
            }
            if (DragEndInput)
            {
                ReturnToDefaultState();
            }
            // Scrolling is handled in every state.
            if (CheckScroll)
            {
                ZoomInCamera(GetScrollDir);
            }
        }

        private void HandleTouchInput()
        {
            HandleTouchZoom();
            HandleTouchRotation();
            HandleTouchMove();
        }

        private void HandleTouchZoom()
        {
            if (_gestureRecognizer.ScaleRecognizer.State == GestureRecognizerState.Executing)
            {
                float scaleValue = _gestureRecognizer.ScaleRecognizer.ScaleMultiplierRange;
                // The pinch scale moves the target zoom with a -4 factor and sensitivity, then is
                // clamped into _zoomSpan.
                _targetZoom = Mathf.Clamp(_targetZoom + scaleValue * _cameraZoomSensitivity * Time.deltaTime * -4f, _zoomSpan.x, _zoomSpan.y);
                OnCameraZoomed?.Invoke();
            } 
        }

        private void HandleTouchRotation()
        {
            if (_gestureRecognizer.RotateRecognizer.State == GestureRecognizerState.Executing)
            {
                // Only the x component survives, so the twist gesture changes yaw alone; the
                // rotation speed is applied here and again inside MouseToAxis.
                Vector2 yaw = Vector2.right * _cameraRotationSpeed * (_gestureRecognizer.RotateRecognizer.RotationDegreesDelta * Time.deltaTime * 200f);

                Vector3 newAngles = ClampWithCurrent(MouseToAxis(yaw));

                RoteteCameraOnAxis(newAngles);

                // Unlike the mouse path, touch rotation is committed immediately, so each frame's
                // delta builds on the last.
                _currentEulerAngles = newAngles;
                
                OnCameraRotated?.Invoke();
            }
        }

        private void HandleTouchMove()
        {
            // Refreshing the base first makes each pan delta add to the holder's current position.
            UpdateCameraPosition();

            if (_gestureRecognizer.PanRecognizer.State == GestureRecognizerState.Began)
            {
                // do not move world if interacting with an object
                if (GetCurrentFocusedObjectLayer() != 5)
                {
                    _cameraState = State.drag;
                    _startDragPosition = _cameraHolderTransform.position;
                }
            }
            else if (_gestureRecognizer.PanRecognizer.State == GestureRecognizerState.Executing && _cameraState == State.drag)
            {
                Vector2 delta = new Vector2(_gestureRecognizer.PanRecognizer.DeltaX, _gestureRecognizer.PanRecognizer.DeltaY);
                // The delta is negated so the holder moves opposite to the pan direction.
                Vector3 positionToAdd = ClampWithCurrentPos(MouseToWorld(-1f * delta));

                MoveHolderInDirection(positionToAdd);
            }
            else
            {
                // Any other recognizer state leaves drag and returns to normal.
                _cameraState = State.normal;
            }
        }        

        private void InitializeRotation()
        {
            _cameraState = State.rotate;
            _stateStartMousePosition = Input.mousePosition;
        }

        private void InitializeDrag()
        {
            // Commits any in-progress rotation before the state and start pointer are overwritten.
            SaveCameraRotation();
            _cameraState = State.drag;
            _stateStartMousePosition = Input.mousePosition;
            _startDragPosition = _cameraHolderTransform.position;
        }

        private void ReturnToDefaultState()
        {
            // This must precede the state change, because SaveCameraRotation only acts while the
            // state is rotate.
            SaveCameraRotation();
            _cameraState = State.normal;
            _edgeTime = 0;
        }

        private void HandleState()
        {
            switch (_cameraState)
            {
                case State.normal:
                    HandleEdgeCheck();
                    break;
                case State.drag:
                    HandleCameraDrag();
                    break;
                case State.rotate:
                    HandleCameraRotation();
                    break;
            }
        }

        private void HandleCameraRotation()
        {
            GetMouseDifference(out Vector2 yaw);

            Vector3 newAngles = ClampWithCurrent(MouseToAxis(yaw));

            // Only the transform changes here; _currentEulerAngles stays fixed until release, so
            // the offset from the start pointer is not accumulated twice.
            RoteteCameraOnAxis(newAngles);
        }

        private void SaveCameraRotation()
        {
            if(_cameraState != State.rotate)
            {
                return;
            }

            GetMouseDifference(out Vector2 yaw);

            _currentEulerAngles = ClampWithCurrent(MouseToAxis(yaw));
        }

        private void HandleCameraDrag()
        {
            GetMouseDifference(out Vector2 pull);

            // The pull is start minus current, so moving the pointer right moves the holder along
            // its -right axis.
            Vector3 newPosition = ClampWithCurrentPos(MouseToWorld(pull));

            MoveHolderInDirection(newPosition);
        }

        private void HandleEdgeCheck()
        {
            UpdateCameraPosition();

            Vector3 dir = MousePosOnEdgeToDirection(Input.mousePosition);
            if (CheckEdgeTime(dir))
            {
                // Edge direction is added to the refreshed base, then clamped to the map bounds.
                MoveHolderInDirection(ClampWithCurrentPos(dir));
            }
        }

        private void RoteteCameraOnAxis(Vector3 eulerAngles)
        {
            _cameraHolderTransform.rotation = Quaternion.Euler(eulerAngles);

            OnCameraRotated?.Invoke();
        }

        private void MoveHolderInDirection(Vector3 position)
        {
            _cameraHolderTransform.position = position;

            OnCameraMoved?.Invoke();
        }

        private void ZoomInCamera(float dir)
        {
            _targetZoom = Mathf.Clamp(_targetZoom + dir * _cameraZoomSensitivity, _zoomSpan.x, _zoomSpan.y);
            
            OnCameraZoomed?.Invoke();
        }

        private void UpdateCameraPosition()
        {
            _startDragPosition = _cameraHolderTransform.position;
        }

        private Vector3 MouseToAxis(Vector3 mouseVector)
        {
            // Vertical pointer movement pitches and horizontal movement yaws with the sign
            // flipped. A difference of (100, 20) with speed 0.1 gives (2, -10, 0).
            return new Vector3(mouseVector.y, -mouseVector.x, 0) * _cameraRotationSpeed;
        }

        private Vector3 ClampWithCurrent(Vector3 eulerToAdd)
        {
            // Pitch is clamped to -25..50. Yaw wraps with %, which keeps the sign: -370 % 360 is
            // -10.
            return new Vector3(Mathf.Clamp(_currentEulerAngles.x + eulerToAdd.x, _cameraXAngleSpan.x, _cameraXAngleSpan.y), (_currentEulerAngles.y + eulerToAdd.y) % 360, 0f);
        }

        private Vector3 ClampWithCurrentPos(Vector3 positionToAdd)
        {
            // Height is dropped (y = 0), so only x and z are kept; HandleCameraYPosition handles
            // height separately.
            return new Vector3(
                Mathf.Clamp(positionToAdd.x + _startDragPosition.x,
                    _worldBoundsOffset.x, _mapData.WorldSize.x - _worldBoundsOffset.x),
                0f,
                Mathf.Clamp(positionToAdd.z + _startDragPosition.z, _worldBoundsOffset.y, 
                    _mapData.WorldSize.y - _worldBoundsOffset.y));
        }

        private Vector3 MouseToWorld(Vector3 mouseVector)
        {
            // Speed grows with zoom by (zoom × 0.025 + 1): factor 2 at zoom 40, factor 1 at zoom
            // 0.
            return _cameraHolderTransform.right * mouseVector.x * _cameraMoveSpeed * (_targetZoom * 0.025f + 1f)
                   + _cameraHolderTransform.forward * mouseVector.y * _cameraMoveSpeed * (_targetZoom * 0.025f + 1f);
        }

        private Vector3 MousePosOnEdgeToDirection(Vector3 mousePosition)
        {
            Vector3 horizontal = Vector3.zero;

            // The left zone is 0.5% of the width, the right and the vertical zones 1%. Positions
            // at 0, at the screen size or beyond produce no direction.
            horizontal =
                mousePosition.x < Screen.width * 0.005f && mousePosition.x > 0
                    ? -_cameraHolderTransform.right
                    : mousePosition.x > Screen.width * 0.99f && mousePosition.x < Screen.width ? _cameraHolderTransform.right : Vector3.zero;

            Vector3 vertical = mousePosition.y < Screen.height * 0.01f && mousePosition.y > 0
                ? -_cameraHolderTransform.forward
                : mousePosition.y > Screen.height * 0.99f && mousePosition.y < Screen.height ? _cameraHolderTransform.forward : Vector3.zero;

            // With speed 0.01 and zoom 40, each active axis moves 0.01 × 25 = 0.25 units per
            // frame.
            return _cameraMoveSpeed * (_targetZoom * 0.5f + 5f) * (horizontal + vertical);
        }

        private void GetMouseDifference(out Vector2 difference)
        {
            difference = _stateStartMousePosition - Input.mousePosition;
        }

        private bool CheckEdgeTime(Vector3 direction)
        {
            if (direction == Vector3.zero)
            {
                _edgeTime = 0;
                return false;
            }
            else
            {
                _edgeTime += Time.deltaTime;
                // Panning only starts after 0.25 s in an edge zone, then continues every frame
                // while the pointer stays there.
                return _edgeTime > 0.25f;
            }
        }

        private void SetParametersFromSettings(GameSettingsManager.GameSettingsCollection settings)
        {
            _cameraMoveSpeed = settings.CameraMoveSensitivity;
            _cameraRotationSpeed = Vector2.one * settings.CameraRotateSensitivity;
            _cameraZoomSensitivity = settings.CameraZoomSensitivity;
        }

        private bool RotationStartInput
        {
            get
            {
                // Button 1 is the right mouse button.
                return Input.GetMouseButtonDown(1);
            }
        }
        private bool DragStartInput
        {
            get
            {
                // Button 2 is the middle mouse button.
                return Input.GetMouseButtonDown(2);
            }
        }

        private bool RotationEndInput
        {
            get
            {
                return _cameraState == State.rotate && Input.GetMouseButtonUp(1);
            }
        }
        private bool DragEndInput
        {
            get
            {
                return _cameraState == State.drag && Input.GetMouseButtonUp(2);
            }
        }

        private bool CheckScroll
        {
            get
            {
                return Input.mouseScrollDelta.y != 0f;
            }
        }

        private float GetScrollDir
        {
            get
            {
                // Negated so scrolling up lowers the zoom: a scroll of 1 at sensitivity 1 takes 40
                // to 39.
                return -Input.mouseScrollDelta.y;
            }
        }

        private bool MouseOverUI
        {
            get 
            {
                return EventSystem.current.IsPointerOverGameObject();
            }
        }

        private enum State
        {
            normal,
            drag,
            rotate
        }

        private int GetCurrentFocusedObjectLayer()
        {
            // A direct cast, so a module of another type throws rather than giving null.
            var standaloneInputModuleWithFocus =
                (StandaloneInputModuleWithFocusGO)EventSystem.current.currentInputModule;
            if (standaloneInputModuleWithFocus == null || standaloneInputModuleWithFocus.CurrentFocusedGameObject == null)
            {
                // -1 never equals 5, so a touch pan is allowed when nothing has focus.
                return -1;
            }
            
            return standaloneInputModuleWithFocus.CurrentFocusedGameObject.layer;
        }

        public void Setup(Vector3 position, Vector3 rotation, float zoom)
        {
            // The camera then eases toward this zoom; the angles become the base for later
            // rotation steps, while the position goes to this component's own transform.
            _targetZoom = zoom;
            _currentEulerAngles = rotation;
            transform.position = position;
        }
    }
}
