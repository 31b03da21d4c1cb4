/*
 * In story mode only, makes the canvas group transparent and fades it in over 0.5 seconds after
 * _delay seconds. In other modes its alpha is left untouched.
 */
using DG.Tweening;
using Taldatec.CoAdapt.UI.MainMenu;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class TweenAlphaAfterTime : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private float _delay = 1f;

        private void Start()
        {
            if (ConfigurationCollector.Instance.ActiveGameMode != ConfigurationCollector.GameMode.StoryMode)
                return;

            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade(1f, .5f).SetDelay(_delay);
        }
    }
}
