/*
 * Tutorial variant of the pause overlay with the same fade and raycast handling. It has only
 * continue, settings and main menu buttons, does no time pausing or saving, and its main menu
 * button loads the menu scene straight away.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Taldatec.CoAdapt.StoryMode;

namespace Taldatec.CoAdapt.UI
{
    public class PausePanelTutorial : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        [Header("Buttons")]
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _settingsBackButton;
        [SerializeField] private Button _mainMenuButton;

        [Header("Panels")]
        [SerializeField] private GameObject _settingsPanel;

        private bool _isEnabled;

        private void Start()
        {
            // Hides the overlay and settings panel without a fade before wiring the buttons.
            DisablePause(true);
            ConfigureButtons();
        }

        public bool isEnabled()
        {
            return _isEnabled;
        }

        private void ConfigureButtons()
        {
            _continueButton.onClick.AddListener(() => { DisablePause(false); });
            _mainMenuButton.onClick.AddListener(MainMenuButtonAction);

            _settingsButton.onClick.AddListener(() => { _settingsPanel.SetActive(true); });
            _settingsBackButton.onClick.AddListener(() => { _settingsPanel.SetActive(false); });
        }

        public void EnablePause()
        {
            _isEnabled = true;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.alpha = 0f;
            _canvasGroup.DOFade(1, 0.3f);
        }

        public void DisablePause(bool immediately)
        {
            // With immediately false, alpha is reset to 1 and fades to 0 over 0.3 seconds;
            // raycasts are released at once, so the scene behind is clickable during the fade.
            _isEnabled = false;
            _settingsPanel.SetActive(false);
            _canvasGroup.blocksRaycasts = false;
            if (immediately)
            {
                _canvasGroup.alpha = 0f;
            }
            else
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.DOFade(0, 0.3f);
            }
        }

        private void MainMenuButtonAction()
        {
            SceneLoader.Instance.LoadMainMenu();
        }
    }
}
