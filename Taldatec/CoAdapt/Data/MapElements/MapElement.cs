/*
 * Abstract base for objects placed on the map, holding the element's data, a lazily cached size,
 * the cost and energy rules derived from that size, and the construction lifecycle. Awake finds
 * the renderer, loads the construction material and icon prefab from Resources and caches the
 * normal materials. It also subscribes SpawnConstructionEffects to OnPositionChanged, so the first
 * position a subclass sets shows construction visuals. FinishConstruction clears the construction
 * flag, raises OnElementUpdated, restores the materials, removes the icon and raises
 * OnElementConstructed. Subclasses supply the position, the size calculation, the removal rule
 * and, optionally, their own cell lookups.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Taldatec.CoAdapt.Data.MapElements
{
    public abstract class MapElement : MonoBehaviour
    {
        [SerializeField]
        protected ElementData _elementData;
        protected Material _constructionMaterial;
        protected GameObject _constructionEffectsPrefab;
        protected GameObject _constructionEffects;
        private float _constructionFinishTime;
        private float _size;
        private Material[] _sharedMaterials;
        protected MeshRenderer _renderer;
        /// <summary>
        /// Subclasses invoke this after setting their position; only SpawnConstructionEffects
        /// subscribes to it here.
        /// </summary>
        protected UnityAction OnPositionChanged;
        public abstract Vector3 Position { get; }

        protected abstract float CalculateSize();
        protected abstract bool CheckIfRemovePossible();

        public delegate void ElementUpdatedEvent();
        public event ElementUpdatedEvent OnElementUpdated;
        public event ElementUpdatedEvent OnElementRemoved;
        public event ElementUpdatedEvent OnElementConstructed;
        protected virtual void Awake()
        {

            // The renderer is taken from this object first and otherwise from its children. With
            // none found, Awake stops early, so no construction material is loaded, no materials
            // are cached and no effects subscription is made.
            if (TryGetComponent(typeof(MeshRenderer), out Component component))
            {
                _renderer = (MeshRenderer)component;
            }
            else
            {
                MeshRenderer tempRenderer = GetComponentInChildren<MeshRenderer>();
                if (tempRenderer != null)
                {
                    _renderer = tempRenderer;
                }
                else
                {
                    Debug.LogWarning("Map element has no mesh renderers!");
                    return;
                }
            }

            LoadConstructionReferences();
            _sharedMaterials = _renderer.sharedMaterials;
            if (_constructionEffectsPrefab != null)
            {
                // Without the prefab no subscription is made, so setting the position applies no
                // construction materials.
                OnPositionChanged += SpawnConstructionEffects;
            }
        }

        public float ConstructionFinishTime { get => _constructionFinishTime; set => _constructionFinishTime = value; }
        public bool InConstruction => _inConstruction;
        /// <summary>
        /// Fixed delay plus a per-size rate: delay 2, rate 0.5 and Size 10 give 2 + 5 = 7.
        /// </summary>
        public float BuildTime => _elementData.BuildTimeDelay + _elementData.BuildTimeCalculated * Size;
        public ElementData Data => _elementData;
        public float Size
        {
            get
            {
                // Zero means not yet calculated, so a size that really is 0 is recalculated on
                // every read; SetSize can preset the cache.
                if (_size == 0)
                    _size = CalculateSize();
                return _size;
            }
        }
        public bool TakesEnergy => _elementData.EnergyConsumption > 0;
        public bool CanBeRemoved => CheckIfRemovePossible();
        /// <summary>
        /// Every element starts under construction until FinishConstruction runs.
        /// </summary>
        private bool _inConstruction = true;

        protected virtual void SpawnConstructionEffects()
        {
            // Removing itself makes the position-triggered call happen at most once.
            OnPositionChanged -= SpawnConstructionEffects;

            if (!_inConstruction)
                return;

            Material[] newUsedMaterials = new Material[_renderer.sharedMaterials.Length];

            for(int i = 0; i < newUsedMaterials.Length; i++)
            {
                newUsedMaterials[i] = _constructionMaterial;
            }

            _renderer.sharedMaterials = newUsedMaterials;

            if (_constructionEffectsPrefab != null && _constructionEffects == null)
            {
                _constructionEffects = Instantiate(_constructionEffectsPrefab, transform);

                Vector3 effectsPosition = GetComponent<Collider>().bounds.center;
                effectsPosition.y += GetComponent<Collider>().bounds.size.y / 2f + 0.75f;
                _constructionEffects.transform.position = effectsPosition;
            }
        }
        /// <summary>
        /// Puts back the materials cached in Awake or given to SetNewMaterials.
        /// </summary>
        protected virtual void EndConstructionEffects()
        {
            if (_renderer != null)
                _renderer.sharedMaterials = _sharedMaterials;

            if (_constructionEffects != null)
            {
                Destroy(_constructionEffects);
            }

        }
        /// <summary>
        /// Destruction raises OnElementRemoved, the same event InvokeRemovedEvent raises on demand.
        /// </summary>
        private void OnDestroy()
        {
            OnElementRemoved?.Invoke();
        }
        public virtual float EnergyIntake()
        {
            return Size * _elementData.EnergyConsumption;
        }
        public void SetData(ElementData data)
        {
            _elementData = data;
        }
        public void SetSize(float size)
        {
            _size = size;
        }
        /// <summary>
        /// Order: updated event, visuals restored, then constructed event.
        /// </summary>
        public void FinishConstruction(object param = null)
        {
            _inConstruction = false;
            InvokeModifiedEvent();
            EndConstructionEffects();
            OnElementConstructed?.Invoke();
        }
        private void LoadConstructionReferences()
        {
            _constructionMaterial = (Material)Resources.Load("CustomConstructionMaterial");
            _constructionEffectsPrefab = (GameObject)Resources.Load("ConstructionIconPrefab");
        }
        public virtual float CalculateCosts()
        {
            return Size * _elementData.MaintanceCost;
        }
        public virtual float RemovalCost()
        {
            return Size * _elementData.DemolishCost;
        }
        public virtual Vector2Int[] GetModifiedCells()
        {
            // The object is moved to layer 31 for the duration of the query, and its original
            // layer is restored before returning.
            int originalLayer = gameObject.layer;
            gameObject.layer = 31;
            MapData mapData = FindObjectOfType<MapData>();

            MeshCollider collider = GetComponent<MeshCollider>();

            // Cell range from the collider bounds divided by CellSize, clamped below at 0 and
            // above at the world's last cell index. Example: CellSize 2 and bounds from x 3.1 to
            // 8.2 give cells 1 to 5.
            Vector2Int minCorner = new Vector2Int(Mathf.Max(Mathf.FloorToInt(collider.bounds.min.x / mapData.CellSize), 0), Mathf.Max(Mathf.FloorToInt(collider.bounds.min.z / mapData.CellSize), 0));
            Vector2Int maxCorner = new Vector2Int(Mathf.Min(Mathf.CeilToInt(collider.bounds.max.x / mapData.CellSize), Mathf.CeilToInt(mapData.WorldSize.x / mapData.CellSize) - 1), Mathf.Min(Mathf.CeilToInt(collider.bounds.max.z / mapData.CellSize), Mathf.CeilToInt(mapData.WorldSize.y / mapData.CellSize) - 1));

            System.Collections.Generic.List<Vector2Int> results = new System.Collections.Generic.List<Vector2Int>();

            for (int x = minCorner.x; x <= maxCorner.x; x++)
            {
                for (int y = minCorner.y; y <= maxCorner.y; y++)
                {
                    // Each cell is tested with a box 0.01 smaller than the cell on each side, so
                    // neighbours that only touch the shape are not counted; the box's half height
                    // equals the full bounds height.
                    if(Physics.CheckBox( //Physics.checkbox works better than contains due to possible concave shapes
                        new Vector3(x * mapData.CellSize + mapData.CellSize / 2f, collider.bounds.center.y, y * mapData.CellSize + mapData.CellSize / 2f),
                        new Vector3(mapData.CellSize / 2f - 0.01f, collider.bounds.size.y, mapData.CellSize / 2f - 0.01f), Quaternion.identity, LayerMask.GetMask("Simulator")))
                    {
                        results.Add(new Vector2Int(x, y));
                    }
                }
            }
            gameObject.layer = originalLayer;
            return results.ToArray();
        }
        /// <summary>
        /// Subclasses override this with lookups computed from their own placement data; by default
        /// it is the physics query.
        /// </summary>
        public virtual Vector2Int[] GetModifiedCellsDiscrete()
        {
            return GetModifiedCells();
        }
        public void InvokeModifiedEvent()
        {
            OnElementUpdated?.Invoke();
        }
        public void InvokeRemovedEvent()
        {
            OnElementRemoved?.Invoke();
        }
        /// <summary>
        /// Only changes what EndConstructionEffects restores; the renderer keeps its current
        /// materials until then.
        /// </summary>
        public void SetNewMaterials(Material[] materials)
        {
            _sharedMaterials = materials;
        }
        /// <summary>
        /// Raises the same event as InvokeModifiedEvent, but is reachable only from subclasses.
        /// </summary>
        protected void InvokeUpdatedEvent()
        {
            OnElementUpdated?.Invoke();
        }
    }
}
