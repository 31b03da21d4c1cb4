/*
 * Builds flood water at start from the scene's terrain. Each child of the object named "Surface
 * Solid", or that object itself if it has no children, is copied under this object's first child
 * with the main flood material. Each copy is raised to local height 1.25 and put on layer 2,
 * Unity's Ignore Raycast layer. The holder is then cloned, and the renderers under the original
 * get the secondary material.
 */
using UnityEngine;
namespace Taldatec.CoAdapt.Graphics
{
    public class FloodEffectGenerator : MonoBehaviour
    {
        [SerializeField]
        private Material _floodWaterMatSecondary;

        [SerializeField]
        private Material _floodWaterMatMain;

        public void Start()
        {
            // Needs an active object with this exact name in the scene.
            var surfaceSolid = GameObject.Find("Surface Solid").transform;
            var floodSecondaryHolder = transform.GetChild(0);

            if(surfaceSolid.childCount > 0)
            {
                foreach(Transform child in surfaceSolid)
                {
                    var floodCopy = Instantiate(child.gameObject, child.transform.position, child.transform.rotation, floodSecondaryHolder);
                    floodCopy.GetComponent<MeshRenderer>().material = _floodWaterMatMain;
                    floodCopy.transform.localPosition = new Vector3(floodCopy.transform.localPosition.x, 1.25f, floodCopy.transform.localPosition.z);
                    floodCopy.layer = 2;
                }
            }
            else
            {
                var floodCopy = Instantiate(surfaceSolid.gameObject, surfaceSolid.transform.position, surfaceSolid.transform.rotation, floodSecondaryHolder);
                floodCopy.GetComponent<MeshRenderer>().material = _floodWaterMatMain;
                floodCopy.transform.localPosition = new Vector3(floodCopy.transform.localPosition.x, 1.25f, floodCopy.transform.localPosition.z);
                floodCopy.layer = 2;
            }

            // The clone is appended as the last child, so GetChild(0) below is still the original
            // holder. Because it is cloned before the recolor, it keeps the main material while
            // the original switches to the secondary one.
            Instantiate(floodSecondaryHolder, transform);

            foreach(var meshRenderer in transform.GetChild(0).GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.material = _floodWaterMatSecondary;
                meshRenderer.gameObject.layer = 2;
            }
        }
    }
}
