/*
 * Plays a configured clip through the shared AudioManager whenever the MapElement on the same
 * object raises its construction-finished event.
 */
using Taldatec.CoAdapt.Data.MapElements;
using UnityEngine;

namespace Taldatec.CoAdapt.Audio
{
    [RequireComponent(typeof(MapElement))]
    public class ConstructionPlaySound : MonoBehaviour
    {
        [SerializeField] private AudioClip _constructionFinishedClip;

        private MapElement _mapElement;

        private void Awake()
        {
            _mapElement = GetComponent<MapElement>();
            // AudioManager.Instance is read only when the event fires, not during Awake.
            _mapElement.OnElementConstructed += () => AudioManager.Instance.PlaySound(_constructionFinishedClip);
        }
    } 
}
