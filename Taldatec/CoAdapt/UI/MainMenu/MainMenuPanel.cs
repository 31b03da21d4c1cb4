#region

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class that implements main menu panels
    /// implement show method which show panel
    /// implement Hide method which is used to hide panel
    /// UnityEvent OnHide is invoked after hide
    /// Used for example to start showing another panel after hiding it
    /// Hide is invoked directly in Start
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class MainMenuPanel : MonoBehaviour
    {
        public delegate void PanelEvent();

        public PanelEvent OnHide;

        [SerializeField] private Vector2 _enableShift;
        [SerializeField] protected Button _backButton;

        private CanvasGroup _canvasGroup;
        private RectTransform _rectTransform;

        private Vector2 _startingPos;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _rectTransform = GetComponent<RectTransform>();

            _startingPos = _rectTransform.anchoredPosition;

            // _backButton must be assigned or Awake throws.
            _backButton.onClick.AddListener(OnBackButtonClicked);
        }

        private void Start()
        {
            Hide();
        }

        public void Hide()
        {
            _canvasGroup.DOFade(0, 0.2f);
            // Set immediately so a fading panel takes no clicks.
            _canvasGroup.blocksRaycasts = false;
            // Fires at once, not after the fade, and also from Start, so the next panel can begin
            // showing while this one fades.
            OnHide?.Invoke();
        }

        public virtual void Show()
        {
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade(1, 0.4f).SetEase(Ease.InQuad);
            
            // Jumps by _enableShift, then slides back to the Awake position, so repeated shows
            // always end in the same place.
            _rectTransform.anchoredPosition += _enableShift;
            _rectTransform.DOAnchorPos(_startingPos, 0.4f);
        }

        protected virtual void OnBackButtonClicked()
        {
            Hide();
        }
    }
}
