/*
 * Covers a building's roof with PV prefabs one second after start. It creates a child container
 * and hands it to the required BuildingElement. It then walks a 2-unit grid over the
 * MeshCollider's bounds and places a panel at the top of the bounds wherever the whole 2×2
 * footprint hits this building.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;

namespace Taldatec.CoAdapt.MapEditor
{
    [RequireComponent(typeof(BuildingElement))]
    public class RoofPVSpawner : MonoBehaviour
    {
        private const int SIZE = 2;

        [SerializeField] private Transform _pvParent;
        [SerializeField] private GameObject _pvPrefab;

        public GameObject PvPrefab { set => _pvPrefab = value; }

        /// <summary>
        /// Needs a MeshCollider on this object, and _pvPrefab must be set, in the inspector or
        /// through PvPrefab, before the wait ends.
        /// </summary>
        public IEnumerator Start()
        {
            yield return new WaitForSeconds(1);
            _pvParent = new GameObject().transform;
            _pvParent.parent = transform;
            _pvParent.ResetTransform();
            GetComponent<BuildingElement>().SetPVGameObject(_pvParent.gameObject);
            SpawnPanels();
        }

        private void SpawnPanels()
        {
            GetPositionList(out List<Vector3> positions);
            InstantiateAtPositions(positions);
        }

        private void GetPositionList(out List<Vector3> positions)
        {
            positions = new List<Vector3>();

            MeshCollider col = GetComponent<MeshCollider>();
            for (float x = col.bounds.min.x; x < col.bounds.max.x; x += SIZE)
            {
                for (float z = col.bounds.min.z; z < col.bounds.max.z; z += SIZE)
                {
                    // Example: grid point (10, 20) tests from (9, 19), so CollidingInPosition
                    // samples (9,19), (11,19), (9,21) and (11,21) around the panel placed at (10,
                    // top, 20).
                    var testPos = new Vector3(x, col.bounds.max.y, z) - new Vector3(1, 0, 1);
                    if (CollidingInPosition(testPos))
                    {
                        positions.Add(new Vector3(x, col.bounds.max.y, z));
                    }
                }
            }
        }

        private bool CollidingInPosition(Vector3 position)
        {
            for (int i = 0; i < SIZE; i++)
            {
                for (int j = 0; j < SIZE; j++)
                {
                    // Each sample is a thin box reaching one unit above and below the roof height
                    // on the building layer. A single sample that misses this object rejects the
                    // spot.
                    if (!System.Array.Exists(Physics.OverlapBox(position + new Vector3(i * SIZE, 0, j * SIZE), new Vector3(0.01f, 1f, 0.01f), Quaternion.identity, (int)LayerMaskBase.BuildingLayerMask),
                    hit => hit.gameObject == this.gameObject))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void InstantiateAtPositions(List<Vector3> positions)
        {
            for (int i = 0; i < positions.Count; i++)
            {
                Instantiate(_pvPrefab, positions[i], Quaternion.identity, _pvParent);
            }
        }
    }
}
