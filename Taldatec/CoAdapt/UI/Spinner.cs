/*
 * Spins its transform around the negative Z axis at _speed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class Spinner : MonoBehaviour
    {
        [SerializeField] private float _speed = 60.0f;

        private void Update()
        {
            transform.Rotate(Vector3.back * (_speed * Time.deltaTime));
        }
    }
}
