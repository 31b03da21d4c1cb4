/*
 * Scales the object up to _hoverScale over 0.2 seconds when the pointer enters, and plays that
 * same tween backwards with an out-quint ease when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    using DG.Tweening;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;

    public class TweenScaleOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private float _hoverScale = 1.3f;

        private TweenerCore<Vector3, Vector3, VectorOptions> _tween;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _tween.Rewind();
            // Auto-kill is off so the finished tween stays alive for PlayBackwards on exit.
            _tween = transform.DOScale(_hoverScale, 0.2f).SetAutoKill(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _tween.SetEase(Ease.OutQuint).PlayBackwards();
        }
    }
}
