/*
 * Turns this object every frame to face the main camera's position.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class SpriteFaceCamera : MonoBehaviour
    {
        private void Update()
        {
            transform.LookAt(UnityEngine.Camera.main.transform.position);
        }
    }
}
