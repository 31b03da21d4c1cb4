/*
 * Loops the Image's fill amount between empty and full, one linear second each way, by having each
 * tween's completion start the opposite tween.
 */
using DG.Tweening;

namespace Taldatec.CoAdapt.MapGenerator.TMP
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class LoadingImage : MonoBehaviour
    {
        private Image imageComponent;
        private void Awake()
        {
            // RequireComponent ensures an Image exists, and Awake runs before Start, so the tweens
            // have a component.
            imageComponent = GetComponent<Image>();
        }
        // Start is called before the first frame update
        void Start()
        {
           // The image drains first, from whatever fill it starts with.
           EmptyOutImage();
        }

        private void FillInImage()
        {
            imageComponent.DOFillAmount(1f, 1f).SetEase(Ease.Linear).OnComplete(() =>
            {
                EmptyOutImage();
            });
        }

        private void EmptyOutImage()
        {
            imageComponent.DOFillAmount(0f, 1f).SetEase(Ease.Linear).OnComplete(() =>
            {
                // FillInImage calls back here when it completes, so the two methods alternate with
                // no end.
                FillInImage();
            });
        }
    }
}
