/*
 * Repeatedly replays one wind effect: from 1 s after StartSpawner, at the given rate, it restarts
 * it at a random point within bounds at height 15 while wind is active, or stops it otherwise.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Taldatec.CoAdapt.StoryMode
{
    public class WindVFXSpawner : MonoBehaviour
    {
        [SerializeField] private VisualEffect _visualEffect;

        private Vector2 _bounds;

        private WindScenario _scenario;

        public void StartSpawner(float repeatRate, Vector2 bounds, WindScenario scenario)
        {
            _scenario = scenario;

            _bounds = bounds;
            // Invoked by name, so the string must match the method.
            InvokeRepeating("Spawner", 1, repeatRate);
        }

        private void Spawner()
        {
            
            if (_scenario.IsWindActive)
            {
                _visualEffect.Reinit();
                _visualEffect.transform.position = new Vector3(UnityEngine.Random.Range(0, _bounds.x), 15, UnityEngine.Random.Range(0, _bounds.y));
                _visualEffect.Play();
            }
            else
            {
                _visualEffect.Stop();
            }
        }
    }
}
