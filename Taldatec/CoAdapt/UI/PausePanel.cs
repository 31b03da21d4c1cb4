/*
 * Pause menu overlay that fades a CanvasGroup in and out, pauses and resumes story-mode time, and
 * routes its buttons to continue, settings, help, saving and leaving to the main menu. In story
 * mode, leaving goes through a confirmation popup; otherwise it collects end data and opens the
 * summary panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Taldatec.CoAdapt.Logger;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.Saver;

namespace Taldatec.CoAdapt.UI
{
    public class PausePanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        [Header("Buttons")]
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _settingsBackButton;
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _helpButton;
        [SerializeField] private Button _helpBackButton;
        [SerializeField] private Button _helpBackButtonMobile;
        [SerializeField] private Button _mainMenuButton;

        [Header("Panels")]
        [SerializeField] private GameObject _settingsPanel;
        [SerializeField] private GameObject _helpPanel;
        [SerializeField] private GameObject _helpPanelMobile;
        [SerializeField] private SummaryPanel _summaryPanel;

        [Header("Are you sure popups")]
        [SerializeField] private GameObject _areYouSurePopup;
        [SerializeField] private Button _yesButton;

        [Header("Dependencies")]
        [SerializeField] private GameSaver _saver;
        [SerializeField] private Logger.Logger _logger;
        [SerializeField] private StoryModeController _storyModeController;

        /// <summary>
        /// Whether the overlay is open, exposed through isEnabled.
        /// </summary>
        private bool _isEnabled;

        private void Start()
        {
            // Closing without a fade hides the overlay and its sub-panels at scene start, and also
            // calls ResumeTime on the story controller.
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
            _yesButton.onClick.AddListener(SceneLoader.Instance.LoadMainMenu);

            _helpButton.onClick.AddListener(() => { _helpPanel.SetActive(true); });
            _helpBackButton.onClick.AddListener(() => { _helpPanel.SetActive(false);  });

            _settingsButton.onClick.AddListener(() => { _settingsPanel.SetActive(true); });
            _settingsBackButton.onClick.AddListener(() => { _settingsPanel.SetActive(false); });

            // Two listeners run in order: save, then disable the button, so only one save is
            // possible per pause opening; EnablePause makes the button clickable again.
            _saveButton.onClick.AddListener(_saver.SaveGameState);
            _saveButton.onClick.AddListener(() => { _saveButton.interactable = false; });
        }

        public void EnablePause()
        {
            // Raycasts are blocked at once while alpha fades from 0 to 1 over 0.3 seconds, so
            // clicks aimed behind the menu are caught even mid-fade.
            _isEnabled = true;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.alpha = 0f;
            _canvasGroup.DOFade(1, 0.3f);
            _storyModeController.PauseTime();
            _saveButton.interactable = true;
        }

        public void DisablePause(bool immediately)
        {
            // Settings and help panels are closed here, so the next opening starts at the main
            // pause view. With immediately false, alpha restarts at 1 and fades out over 0.3
            // seconds while raycasts already pass through.
            _isEnabled = false;
            _settingsPanel.SetActive(false);
            _helpPanel.SetActive(false);
            _helpPanelMobile.SetActive(false);
            _canvasGroup.blocksRaycasts = false;
            _storyModeController.ResumeTime();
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
            // In story mode only the confirmation popup opens, and its yes button loads the main
            // menu; otherwise end data is collected, the summary is shown and the pause closes
            // without a fade.
            if(_storyModeController.IsStoryMode)
            {
                _areYouSurePopup.SetActive(true);
                return;
            } 

            _logger.CollectEndData();
            _summaryPanel.Show();

            DisablePause(true);
        }
    }
}
