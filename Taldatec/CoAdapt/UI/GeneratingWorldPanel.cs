/*
 * Loading panel that shows a random tip and a status message while the world is generated and then
 * initialized. It subscribes to the generator's completion result and to the area initializer's
 * finish event. On success the message switches to the initialising text. On error it shows a
 * failure state with a return-to-menu button. The panel deactivates itself once initialization
 * finishes.
 */
using System;
using Taldatec.CoAdapt.MapGenerator;
using Taldatec.CoAdapt.Simulator;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class GeneratingWorldPanel : MonoBehaviour
    {
        private const string GENERATING_WORLD_KEY = "UI.GeneratingWorld";
        private const string INITIALIZING_WORLD_KEY = "UI.InitWorld";
        private const string SERVER_ERROR_KEY = "UI.GenerationFailed";
        
        private const string LOADING_TIPS_CONFIG_KEY = "UI.LoadingTips";
        private const int TIPS_ARRAY_LENGTH = 10;

        [SerializeField] private AreaInitializer _areaInitializer;
        [SerializeField] private Color _failColor = Color.red;

        [SerializeField] private MapGenerator.MapGenerator _mapGenerator;
        
        [SerializeField] private TranslationTextElementScript _tipText;
        [SerializeField] private TranslationTextElementScript _mainText;
        [SerializeField] private Button _returnToMenuButton;

        [SerializeField] private Image _gear1, _gear2, _failedImage;

        private void Start()
        {
            // Random.Range with int bounds excludes the upper bound, so the key is one of
            // "UI.LoadingTips[0]" to "UI.LoadingTips[9]".
            _tipText.ConfigElementKey = LOADING_TIPS_CONFIG_KEY + "[" + UnityEngine.Random.Range(0, TIPS_ARRAY_LENGTH) + "]";
            _mainText.ConfigElementKey = GENERATING_WORLD_KEY;

            _areaInitializer.OnInitializationFinished += () => { gameObject.SetActive(false); };

            if (_mapGenerator != null)
            {
                _mapGenerator.OnGeneratorComplete += OnGeneratorComplete;
            }
            else
            {
                // With no generator assigned there is no generation step to wait for, so the panel
                // starts on the initialising message.
                _mainText.ConfigElementKey = INITIALIZING_WORLD_KEY;
            }

            _returnToMenuButton.gameObject.SetActive(false);
            // The button stays hidden until an error result reveals it. The listener is bound to
            // the SceneLoader singleton present when Start runs.
            _returnToMenuButton.onClick.AddListener(SceneLoader.Instance.LoadMainMenu);
        }

        private void OnGeneratorComplete(MapGenerator.MapGenerator.Result result)
        {
            switch(result)
            {
                case MapGenerator.MapGenerator.Result.Success:
                    _mainText.ConfigElementKey = INITIALIZING_WORLD_KEY;
                    break;
                case MapGenerator.MapGenerator.Result.Error:
                    // Hides both gears and shows the failure image, then sets the error key and
                    // tints the text with _failColor.
                    _returnToMenuButton.gameObject.SetActive(true);
                    _gear1.gameObject.SetActive(false);
                    _gear2.gameObject.SetActive(false);
                    _failedImage.gameObject.SetActive(true);
                    _mainText.ConfigElementKey = SERVER_ERROR_KEY;
                    _mainText.GetComponent<TextMeshProUGUI>().color = _failColor;
                    break;
                default:
                    // Any result other than Success or Error throws, so a new enum value needs its
                    // own case here.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
    }
}
