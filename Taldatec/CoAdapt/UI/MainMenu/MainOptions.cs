/*
 * Runs the main menu's button column: it slides the menu and its buttons into view, opens one
 * panel at a time and marks the chosen button with an indicator. Awake caches each button's
 * RectTransform and resting position. Start wires the click handlers and then reacts to the
 * configuration left in MainMenuInitializer, so a return with NewMap or NewMapFromWorkshop opens a
 * panel at once. ShowPanel keeps a single panel visible by hiding all six before showing the
 * chosen one.
 */
#region

using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class that deals with main menu's buttons and panels
    /// </summary>
    public class MainOptions : MonoBehaviour
    {
        [Header("Buttons")] [SerializeField] private Button _newGameButton;
        [SerializeField] private Button _loadGameButton;
        [SerializeField] private Button _multiplayerButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _helpButton;

        [SerializeField] private Button _exitButton;
        /// <summary>
        /// Marks the last clicked button. It is hidden whenever the menu is shown and appears again
        /// on the next click.
        /// </summary>
        [SerializeField] private RectTransform _selectedPanelIndicator;

        [Header("Panels")] [SerializeField] private MainMenuPanel _newGamePanel;
        [SerializeField] private MainMenuPanel _loadGamePanel;
        [SerializeField] private MainMenuPanel _multiplayerPanel;
        [SerializeField] private MainMenuPanel _settingsPanel;
        [SerializeField] private MainMenuPanel _helpPanel;
        [SerializeField] private MainMenuPanel _helpPanelMobile;

        [Header("Tween Settings")] 
        [SerializeField] private Vector2 _enableShift;
        [SerializeField] private Vector2 _buttonShift;

        private RectTransform _rectTransform;
        /// <summary>
        /// The order of this array sets the order in which the buttons slide in, from new game to
        /// exit.
        /// </summary>
        private RectTransform[] _buttonsRectTransforms;
        /// <summary>
        /// Captured in Awake, before any tween shifts the buttons, so ShowTween can always return
        /// them to these resting positions.
        /// </summary>
        private Vector2[] _buttonsStartingPos;

        /// <summary>
        /// Last panel passed to ShowPanel, used to ignore repeated clicks on a panel that is
        /// already open.
        /// </summary>
        private MainMenuPanel _currentPanel;
        
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();

            _buttonsRectTransforms = new[]
            {
                _newGameButton.GetComponent<RectTransform>(),
                _loadGameButton.GetComponent<RectTransform>(),
                _multiplayerButton.GetComponent<RectTransform>(),
                _settingsButton.GetComponent<RectTransform>(),
                _helpButton.GetComponent<RectTransform>(),
                _exitButton.GetComponent<RectTransform>()
            };

            _buttonsStartingPos = new Vector2[_buttonsRectTransforms.Length];

            for (int i = 0; i < _buttonsRectTransforms.Length; i++)
            {
                _buttonsStartingPos[i] = _buttonsRectTransforms[i].anchoredPosition;
            }
        }

        private void Start()
        {
            SetOnClicks();
            ApplyInitConfiguration();
        }

        public void Show()
        {
            _selectedPanelIndicator.gameObject.SetActive(false);
            ShowTween();
        }

        private void ApplyInitConfiguration()
        {
            // NewMap opens the new game panel and NewMapFromWorkshop opens the multiplayer panel,
            // each with its button selected but the indicator left hidden. First, Normal and
            // Tutorial leave the menu as it is. Any other value throws.
            switch (MainMenuInitializer.Instance.InitConfiguration)
            {
                case MainMenuInitializer.InitConfig.NewMap:
                    Show();
                    ShowPanel(_newGamePanel);
                    _newGameButton.Select();
                    break;
                case MainMenuInitializer.InitConfig.NewMapFromWorkshop:
                    Show();
                    ShowPanel(_multiplayerPanel);
                    _multiplayerButton.Select();
                    break;
                case MainMenuInitializer.InitConfig.First:
                case MainMenuInitializer.InitConfig.Normal:
                case MainMenuInitializer.InitConfig.Tutorial:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ShowTween()
        {
            float tweenDuration = 0.4f;
            float buttonDelay = 0.2f;

            // The target is relative to the current position, so each call to Show moves the menu
            // by another _enableShift.
            _rectTransform.DOAnchorPos(_rectTransform.anchoredPosition + _enableShift, tweenDuration)
                .SetEase(Ease.OutQuad);

            for (int i = 0; i < _buttonsRectTransforms.Length; i++)
            {
                // Each button jumps by _buttonShift and then tweens back to its cached position.
                // The delay is i × 0.2 + 0.4 s, so the first button starts once the menu slide
                // ends at 0.4 s and the exit button, at index 5, starts at 1.4 s and settles at
                // 1.8 s.
                _buttonsRectTransforms[i].anchoredPosition += _buttonShift;
                _buttonsRectTransforms[i].DOAnchorPos(_buttonsStartingPos[i], tweenDuration)
                    .SetDelay(i * buttonDelay + tweenDuration).SetEase(Ease.OutQuint);
            }
        }

        private void SetOnClicks()
        {
            _newGameButton.onClick.AddListener(() => ShowPanel(_newGamePanel));
            _newGameButton.onClick.AddListener(() => SetIndicator(_newGameButton));

            _loadGameButton.onClick.AddListener(() => ShowPanel(_loadGamePanel));
            _loadGameButton.onClick.AddListener(() => SetIndicator(_loadGameButton));

            _multiplayerButton.onClick.AddListener(() => ShowPanel(_multiplayerPanel));
            _multiplayerButton.onClick.AddListener(() => SetIndicator(_multiplayerButton));

            _settingsButton.onClick.AddListener(() => ShowPanel(_settingsPanel));
            _settingsButton.onClick.AddListener(() => SetIndicator(_settingsButton));

            _helpButton.onClick.AddListener(() => ShowPanel(_helpPanel));
            _helpButton.onClick.AddListener(() => SetIndicator(_helpButton));

            // The exit button only quits and sets no indicator. Application.Quit has no effect in
            // the Unity editor.
            _exitButton.onClick.AddListener(Application.Quit);
        }

        private void ShowPanel(MainMenuPanel panel)
        {
            // A panel's CanvasGroup blocks raycasts only between Show and Hide, so this check
            // skips a click on the panel that is already open. The same panel can still reopen
            // after it has been hidden, for example by its back button.
            if (_currentPanel == panel && panel.GetComponent<CanvasGroup>().blocksRaycasts)
            {
                return;
            }
            
            _currentPanel = panel;
            
            // Every panel is hidden, including the mobile help panel that no button opens here,
            // and each Hide fires that panel's OnHide.
            _newGamePanel.Hide();
            _loadGamePanel.Hide();
            _multiplayerPanel.Hide();
            _settingsPanel.Hide();
            _helpPanel.Hide();
            _helpPanelMobile.Hide();
            
            panel.Show();
        }

        private void SetIndicator(Button button)
        {
            _selectedPanelIndicator.gameObject.SetActive(true);
            // An anchoredPosition is relative to its own parent and anchors, so the indicator
            // lines up with the button only when both share the same ones.
            _selectedPanelIndicator.anchoredPosition = ((RectTransform)button.transform).anchoredPosition;
        }
    }
}
