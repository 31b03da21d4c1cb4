/*
 * Keeps the player's game settings in one object that survives scene loads, applies the display
 * ones to Unity's Screen, and persists everything through PlayerPrefs. The first instance's Awake
 * registers it as Instance, fills in defaults and then lets LoadPrefs override any stored value by
 * calling the same ChangeValue_ methods the rest of the game uses, so stored values are applied
 * and announced through the same path. Each ChangeValue_ method updates its value, raises
 * OnGameSettingsChanged with a full GameSettingsCollection snapshot, and then raises the event for
 * that one setting. Language has no field here; it is read from and written to
 * LocalizationManagerScript.Instance. Values go back to PlayerPrefs only when the registered
 * instance is destroyed.
 */
using System;
using Taldatec.Localization.Json;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Taldatec.CoAdapt.Settings
{
    public class GameSettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Awake; any later instance destroys its own GameObject,
        /// so this keeps pointing at the original.
        /// </summary>
        public static GameSettingsManager Instance;
        
        // Events
        public event Action<GameSettingsCollection> OnGameSettingsChanged;
        /// <summary>
        /// Each per-setting event fires right after OnGameSettingsChanged, so a handler on both
        /// sees the snapshot first and then the single new value.
        /// </summary>
        public event Action<ResolutionEnum> OnResolutionChanged;
        public event Action<bool> OnFullscreenChanged;
        public event Action<Language> OnLanguageChanged;
        public event Action<float> OnCameraMoveSensitivityChanged;
        public event Action<float> OnCameraRotateSensitivityChanged;
        public event Action<float> OnCameraZoomSensitivityChanged;
        public event Action<bool> OnLoggingChanged;
        public event Action<float> OnVolumeMasterChanged;
        public event Action<float> OnVolumeMusicChanged;
        public event Action<float> OnVolumeSFXChanged;
        public event Action<bool> OnAutosaveChanged;
        
        /// <summary>
        /// x is the low end and y the high end of each range; InitializeValues uses the midpoints
        /// as defaults, while the ChangeValue_ setters store whatever value they are given.
        /// </summary>
        public static readonly Vector2 RANGE_CAMERA_MOVE_SENSITIVITY = new Vector2(0.01f, 0.1f);
        public static readonly Vector2 RANGE_CAMERA_ROTATE_SENSITIVITY = new Vector2(0.02f, 1f);
        public static readonly Vector2 RANGE_CAMERA_ZOOM_SENSITIVITY = new Vector2(0.2f, 8f);
        
        /// <summary>
        /// Stored values are looked up by these key strings, so renaming one makes LoadPrefs miss
        /// the old entry and keep the default.
        /// </summary>
        private const string PLAYER_PREFS_KEY_RESOLUTION = "Resolution";
        private const string PLAYER_PREFS_KEY_FULLSCREEN = "Fullscreen";
        private const string PLAYER_PREFS_KEY_LANGUAGE = "Language";
        private const string PLAYER_PREFS_KEY_CAMERA_MOVE = "CameraMoveSensitivity";
        private const string PLAYER_PREFS_KEY_CAMERA_ROTATE = "CameraRotateSensitivity";
        private const string PLAYER_PREFS_KEY_CAMERA_ZOOM = "CameraZoomSensitivity";
        private const string PLAYER_PREFS_KEY_LOGGING = "Logging";
        private const string PLAYER_PREFS_KEY_VOLUME_MASTER = "VolumeMaster";
        private const string PLAYER_PREFS_KEY_VOLUME_MUSIC = "VolumeMusic";
        private const string PLAYER_PREFS_KEY_VOLUME_SFX = "VolumeSFX";
        private const string PLAYER_PREFS_KEY_AUTOSAVE = "Autosave";
        
        // Values
        private ResolutionEnum _resolution;
        /// <summary>
        /// Backing values for the read-only properties below; they change only through the
        /// ChangeValue_ methods and InitializeValues/LoadPrefs.
        /// </summary>
        private bool _isFullscreen;
        private float _cameraMoveSensitivity;
        private float _cameraRotateSensitivity;
        private float _cameraZoomSensitivity;
        private bool _logging;
        private float _volumeMaster;
        private float _volumeMusic;
        private float _volumeSFX;
        private bool _autosave;
        
        // Properties
        public ResolutionEnum Resolution => _resolution;
        public bool IsFullscreen => _isFullscreen;
        /// <summary>
        /// Reads the localization singleton on every access, including each time a snapshot is
        /// built, so that singleton must exist before any setting changes or is saved.
        /// </summary>
        public Language Language => LocalizationManagerScript.Instance.CurrentLocalization;
        public float CameraMoveSensitivity => _cameraMoveSensitivity;
        public float CameraRotateSensitivity => _cameraRotateSensitivity;
        public float CameraZoomSensitivity => _cameraZoomSensitivity;
        public bool Logging => _logging;
        public float VolumeMaster => _volumeMaster;
        public float VolumeMusic => _volumeMusic;
        public float VolumeSFX => _volumeSFX;
        public bool Autosave => _autosave;


        #region Functions

        void Awake()
        {
            // A second copy, for example from reloading a scene that contains this object, removes
            // itself before touching Instance or the stored values.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Keeps the registered instance alive across scene changes, which is why only Awake's
            // first run initializes and loads.
            DontDestroyOnLoad(gameObject);

            // Defaults and stored values are applied only here, once, for the registered instance.
            InitializeValues();
        }

        void OnDestroy()
        {
            // Duplicates destroyed in Awake also reach OnDestroy; this check stops them from
            // writing their uninitialized values over the stored settings.
            if (Instance != this)
                return;
            
            SavePrefs();
        }

        /// <summary>
        /// Maps the enum to pixel sizes and hands them to Screen.SetResolution, passing Unity's
        /// current fullscreen flag so the window mode stays as it is.
        /// </summary>
        public void ChangeValue_Resolution(ResolutionEnum value)
        {
            _resolution = value;

            // These starting values also cover any enum value outside the switch, so an unexpected
            // value falls back to 1280x720.
            int width = 1280, height = 720;

            switch (_resolution)
            {
                case ResolutionEnum._1280x720:
                    width = 1280;
                    height = 720;
                    break;
                case ResolutionEnum._1920x1080:
                    width = 1920;
                    height = 1080;
                    break;
            }

            Screen.SetResolution(width, height, Screen.fullScreen);
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnResolutionChanged?.Invoke(_resolution);
        }

        /// <summary>
        /// With the default arguments the call flips the current state; passing toggle false sets
        /// it to value, e.g. ChangeValue_Fullscreen(false, true) always ends fullscreen, however
        /// often it is called.
        /// </summary>
        public void ChangeValue_Fullscreen(bool toggle = true, bool value = true)
        {
            if (toggle)
            {
                _isFullscreen = !_isFullscreen;
            }
            else
            {
                _isFullscreen = value;
            }

            // Fullscreen uses Unity's borderless FullScreenWindow mode rather than exclusive
            // fullscreen.
            if (_isFullscreen)
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnFullscreenChanged?.Invoke(_isFullscreen);
        }

        /// <summary>
        /// The manager performs the switch; the snapshot and OnLanguageChanged then read Language
        /// back from it, so they report whatever language it ended up with.
        /// </summary>
        public void ChangeValue_Language(Language value)
        {
            LocalizationManagerScript.Instance.SwitchLanguage(value);
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnLanguageChanged?.Invoke(Language);
        }
        
        /// <summary>
        /// The camera setters store the value as given; the RANGE_ constants are not applied to it
        /// here.
        /// </summary>
        public void ChangeValue_CameraMoveSensitivity(float value)
        {
            _cameraMoveSensitivity = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnCameraMoveSensitivityChanged?.Invoke(_cameraMoveSensitivity);
        }
        
        public void ChangeValue_CameraRotateSensitivity(float value)
        {
            _cameraRotateSensitivity = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnCameraRotateSensitivityChanged?.Invoke(_cameraRotateSensitivity);
        }
        
        public void ChangeValue_CameraZoomSensitivity(float value)
        {
            _cameraZoomSensitivity = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnCameraZoomSensitivityChanged?.Invoke(_cameraZoomSensitivity);
        }
        
        /// <summary>
        /// Same toggle/value rule as ChangeValue_Fullscreen; this only stores the flag and notifies
        /// listeners.
        /// </summary>
        public void ChangeValue_Logging(bool toggle = true, bool value = true)
        {
            if (toggle)
            {
                _logging = !_logging;
            }
            else
            {
                _logging = value;
            }

            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnLoggingChanged?.Invoke(_logging);
        }

        /// <summary>
        /// Volumes are only stored and announced here; applying them to audio is left to the
        /// listeners of these events.
        /// </summary>
        public void ChangeValue_VolumeMaster(float value)
        {
            _volumeMaster = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnVolumeMasterChanged?.Invoke(_volumeMaster);
        }
        
        public void ChangeValue_VolumeMusic(float value)
        {
            _volumeMusic = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnVolumeMusicChanged?.Invoke(_volumeMusic);
        }
        
        public void ChangeValue_VolumeSFX(float value)
        {
            _volumeSFX = value;
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnVolumeSFXChanged?.Invoke(_volumeSFX);
        }

        /// <summary>
        /// Same toggle/value rule as ChangeValue_Fullscreen; callers that want a definite state
        /// pass toggle false.
        /// </summary>
        public void ChangeValue_Autosave(bool toggle = true, bool value = true)
        {
            if (toggle)
            {
                _autosave = !_autosave;
            }
            else
            {
                _autosave = value;
            }
            
            OnGameSettingsChanged?.Invoke(new GameSettingsCollection(_resolution, _isFullscreen, Language, _cameraMoveSensitivity, _cameraRotateSensitivity, _cameraZoomSensitivity, _logging, _volumeMaster, _volumeMusic, _volumeSFX, _autosave));
            OnAutosaveChanged?.Invoke(_autosave);
        }


        /// <summary>
        /// Defaults are set before LoadPrefs so every key missing from PlayerPrefs keeps its
        /// default, and so the snapshots raised while loading carry defaults for the settings not
        /// yet read.
        /// </summary>
        void InitializeValues()
        {
            // Current Resolution
            _resolution = ResolutionEnum._1280x720;
            
            // Current Fullscreen
            _isFullscreen = Screen.fullScreen;
            
            // Currently camera sensitivity mid values
            _cameraMoveSensitivity = (RANGE_CAMERA_MOVE_SENSITIVITY.x + RANGE_CAMERA_MOVE_SENSITIVITY.y) / 2;
            // Midpoints of the ranges: move (0.01 + 0.1) / 2 = 0.055, rotate (0.02 + 1) / 2 =
            // 0.51, zoom (0.2 + 8) / 2 = 4.1.
            _cameraRotateSensitivity = (RANGE_CAMERA_ROTATE_SENSITIVITY.x + RANGE_CAMERA_ROTATE_SENSITIVITY.y) / 2;
            _cameraZoomSensitivity = (RANGE_CAMERA_ZOOM_SENSITIVITY.x + RANGE_CAMERA_ZOOM_SENSITIVITY.y) / 2;
            
            // Currently logging is active
            _logging = true;
            
            // Current volumes are at 30%
            _volumeMaster = 0.3f;
            _volumeMusic = 0.3f;
            _volumeSFX = 0.3f;
            
            // Autosave is active
            _autosave = true;

            // Fullscreen starts from Screen.fullScreen above, so a stored fullscreen value is
            // applied on top of the mode Unity launched in.
            LoadPrefs();
        }
        
        /// <summary>
        /// Enums are stored as their integer values and booleans as 0 or 1, since PlayerPrefs holds
        /// only ints, floats and strings.
        /// </summary>
        void SavePrefs()
        {
            // Save in registry/plist via PlayerPrefs
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY_RESOLUTION, (int)_resolution);
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY_FULLSCREEN, Convert.ToInt32(_isFullscreen));
            // Language is taken from the localization manager at the moment of saving, not from a
            // field of this class.
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY_LANGUAGE, (int)Language);
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_CAMERA_MOVE, _cameraMoveSensitivity);
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_CAMERA_ROTATE, _cameraRotateSensitivity);
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_CAMERA_ZOOM, _cameraZoomSensitivity);
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY_LOGGING, Convert.ToInt32(_logging));
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_VOLUME_MASTER, _volumeMaster);
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_VOLUME_MUSIC, _volumeMusic);
            PlayerPrefs.SetFloat(PLAYER_PREFS_KEY_VOLUME_SFX, _volumeSFX);
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY_AUTOSAVE, Convert.ToInt32(_autosave));
        }

        /// <summary>
        /// Each key is read only if present, so a first run or a cleared PlayerPrefs leaves all
        /// defaults in place and raises no events.
        /// </summary>
        void LoadPrefs()
        {
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_RESOLUTION))
            {
                // Resolution is assigned directly instead of through ChangeValue_Resolution, so
                // loading it neither calls Screen.SetResolution nor raises any event.
                _resolution = (ResolutionEnum)PlayerPrefs.GetInt(PLAYER_PREFS_KEY_RESOLUTION);
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_FULLSCREEN))
            {
                // Convert.ToBoolean turns any nonzero stored int into true, and toggle false makes
                // the stored value be set rather than flipped.
                ChangeValue_Fullscreen(false, Convert.ToBoolean(PlayerPrefs.GetInt(PLAYER_PREFS_KEY_FULLSCREEN)));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_LANGUAGE))
            {
                // The stored int is cast back to Language and goes through SwitchLanguage, so the
                // localization manager must already be set up when this object wakes.
                ChangeValue_Language((Language)PlayerPrefs.GetInt(PLAYER_PREFS_KEY_LANGUAGE));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_CAMERA_MOVE))
            {
                ChangeValue_CameraMoveSensitivity(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_CAMERA_MOVE));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_CAMERA_ROTATE))
            {
                ChangeValue_CameraRotateSensitivity(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_CAMERA_ROTATE));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_CAMERA_ZOOM))
            {
                ChangeValue_CameraZoomSensitivity(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_CAMERA_ZOOM));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_LOGGING))
            {
                ChangeValue_Logging(false, Convert.ToBoolean(PlayerPrefs.GetInt(PLAYER_PREFS_KEY_LOGGING)));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_VOLUME_MASTER))
            {
                ChangeValue_VolumeMaster(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_VOLUME_MASTER));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_VOLUME_MUSIC))
            {
                ChangeValue_VolumeMusic(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_VOLUME_MUSIC));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_VOLUME_SFX))
            {
                ChangeValue_VolumeSFX(PlayerPrefs.GetFloat(PLAYER_PREFS_KEY_VOLUME_SFX));
            }
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY_AUTOSAVE))
            {
                ChangeValue_Autosave(false, Convert.ToBoolean(PlayerPrefs.GetInt(PLAYER_PREFS_KEY_AUTOSAVE)));
            }
        }

        /// <summary>
        /// One member per setting, listed in the same order as the events and PlayerPrefs keys
        /// above.
        /// </summary>
        public enum Function2CallEnum
        {
            Resolution,
            Fullscreen,
            Language,
            CameraMoveSensitivity,
            CameraRotateSensitivity,
            CameraZoomSensitivity,
            Logging,
            VolumeMaster,
            VolumeMusic,
            VolumeSFX,
            Autosave,
        }
        
        /// <summary>
        /// The underlying ints 0 and 1 are what SavePrefs persists, so reordering or inserting
        /// members changes what previously saved values load as.
        /// </summary>
        public enum ResolutionEnum
        {
            _1280x720,
            _1920x1080,
        }

        /// <summary>
        /// A snapshot of every setting at the time of one change; a new one is built for each
        /// OnGameSettingsChanged, and its private setters keep handlers from altering it.
        /// </summary>
        public class GameSettingsCollection
        {
            /// <summary>
            /// Parameters follow the same order used at every call site in GameSettingsManager;
            /// swapping two floats here would compile but mix up the sensitivities or volumes.
            /// </summary>
            public GameSettingsCollection(ResolutionEnum Resolution, bool Fullscreen, Language Language, float cameraMoveSensitivity, float cameraRotateSensitivity, float cameraZoomSensitivity, bool Logging, float VolumeMaster, float VolumeMusic, float VolumeSFX, bool Autosave)
            {
                this.Resolution = Resolution;
                this.Fullscreen = Fullscreen;
                this.Language = Language;
                this.CameraMoveSensitivity = cameraMoveSensitivity;
                this.CameraRotateSensitivity = cameraRotateSensitivity;
                this.CameraZoomSensitivity = cameraZoomSensitivity;
                this.Logging = Logging;
                this.VolumeMaster = VolumeMaster;
                this.VolumeMusic = VolumeMusic;
                this.VolumeSFX = VolumeSFX;
                this.Autosave = Autosave;
            }
            public ResolutionEnum Resolution { get; private set; }
            
            public bool Fullscreen { get; private set; }
        
            public Language Language { get; private set; }
        
            public float CameraMoveSensitivity { get; private set; }
        
            public float CameraRotateSensitivity { get; private set; }
        
            public float CameraZoomSensitivity { get; private set; }
        
            public bool Logging { get; private set; }
        
            public float VolumeMaster { get; private set; }
        
            public float VolumeMusic { get; private set; }
        
            public float VolumeSFX { get; private set; }
            
            public bool Autosave { get; private set; }
        }
        
        #endregion
    }
}
