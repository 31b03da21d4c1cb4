/*
 * Each frame, rotates the compass around Z by the camera's yaw, ignoring its pitch and roll.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.MapEditor;
using UnityEngine;


namespace Taldatec.CoAdapt.UI
{
    public class Compass : MonoBehaviour
    {
        [SerializeField] private RectTransform _rt;
        [SerializeField] private CameraController _cameraController;

        private void Update()
        {
            Quaternion q = Quaternion.identity;
            q.eulerAngles = new  Vector3(0, 0, _cameraController.transform.rotation.eulerAngles.y);
            _rt.rotation = q;
        }
    }
}
