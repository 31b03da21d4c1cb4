/*
 * Models a building map element whose base maintenance cost and energy scale with its volume, plus
 * optional wall, roof and PV upgrades whose rates scale with wall or roof area. Each upgrade has
 * its own data, construction flag and finish time. Add*Upgrade sets the flag and the matching
 * Finish* call clears it, and an upgrade adds cost and energy only once its flag is cleared. Every
 * add, finish and remove ends in ManageMaterials, which shows construction materials and effects
 * while any of the three flags is set. Otherwise it restores the materials and writes the upgrade
 * indices into the shader's _RoofMode and _WallMode. SetSize must be called once with the measured
 * areas, volume and height before costs are read.
 */
using Taldatec.CoAdapt.Extensions;
using UnityEngine;

namespace Taldatec.CoAdapt.Data.MapElements
{
    public class BuildingElement : MapElement
    {
        /// <summary>
        /// Serialized separately from the roof upgrade held in _roofElementData; nothing in this
        /// class reads it for costs or rendering.
        /// </summary>
        [SerializeField]
        private ElementData _roofData;
        private GameObject _pvPanels;
        /// <summary>
        /// Original PV panel materials, captured once by ManageMaterials and put back on the panels
        /// when construction ends.
        /// </summary>
        private Material[] _pvSharedMaterials;
        private float _roofArea;
        private float _wallArea;
        private float _volume;
        private float _height;
        private ElementData _wallElementData;
        private ElementData _roofElementData;
        private ElementData _pvElementData;
        private float _wallConstructionTime;
        private float _roofConstructionTime;
        private float _pvConstructionTime;
        private bool _wallConstruction;
        private bool _roofConstruction;
        private bool _pvConstruction;
        public ElementData PvUpgrade => _pvElementData;
        public ElementData RoofUpgrade => _roofElementData;
        public ElementData WallUpgrade => _wallElementData;
        public ElementData RoofData => _roofData;
        /// <summary>
        /// The three finish times are only stored here; this class never reads them, so whoever
        /// schedules the Finish* calls owns their meaning.
        /// </summary>
        public float WallConstructionFinishTime { get => _wallConstructionTime; set => _wallConstructionTime = value; }
        public float RoofConstructionFinishTime { get => _roofConstructionTime; set => _roofConstructionTime = value; }
        public float PvConstructionFinishTime { get => _pvConstructionTime; set => _pvConstructionTime = value; }
        public bool IsWallInConstruction => _wallConstruction;
        public bool IsRoofInConstruction => _roofConstruction;
        public bool IsPvInConstruction => _pvConstruction;
        /// <summary>
        /// Each of these nine properties repeats one term of CalculateCosts, EnergyIntake or a
        /// removal-cost sum. The term is zero with no upgrade or while that upgrade is under
        /// construction, and otherwise it is the rate times roof or wall area.
        /// </summary>
        public float PvCost => HasPVUpgrade && !IsPvInConstruction ? _pvElementData.MaintanceCost * RoofArea : 0;
        public float RoofCost => HasRoofUpgrade && !IsRoofInConstruction ? _roofElementData.MaintanceCost * RoofArea : 0;
        public float WallCost => HasWallUpgrade && !IsWallInConstruction ? _wallElementData.MaintanceCost * WallArea : 0;
        public float PvEnergy => HasPVUpgrade && !IsPvInConstruction ? _pvElementData.EnergyConsumption * RoofArea : 0;
        public float RoofEnergy => HasRoofUpgrade && !IsRoofInConstruction ? _roofElementData.EnergyConsumption * RoofArea : 0;
        public float WallEnergy => HasWallUpgrade && !IsWallInConstruction ? _wallElementData.EnergyConsumption * WallArea : 0;
        public float PvRemovalCost => HasPVUpgrade && !IsPvInConstruction ? _pvElementData.DemolishCost * RoofArea : 0;
        public float RoofRemovalCost => HasRoofUpgrade && !IsRoofInConstruction ? _roofElementData.DemolishCost * RoofArea : 0;
        public float WallRemovalCost => HasWallUpgrade && !IsWallInConstruction ? _wallElementData.DemolishCost * WallArea : 0;
        public float RoofArea => _roofArea;
        /// <summary>
        /// Any wall upgrade except whiteWall is charged on ClampedWallArea; with no wall upgrade or
        /// a white wall the full area is used.
        /// </summary>
        public float WallArea
        {
            get
            {
                if (_wallElementData != null && _wallElementData.elementID != ID.whiteWall)
                {
                    return ClampedWallArea;
                }
                else
                {
                    return _wallArea;
                }
            }
        }
        public float FullWallArea
        {
            get
            {
                return _wallArea;
            }
        }
        public float Volume => _volume;
        public float Height => _height;
        /// <summary>
        /// Both ID getters dereference the upgrade data, so they throw NullReferenceException
        /// unless the matching Has*Upgrade is true.
        /// </summary>
        public ID GetRoofID => _roofElementData.elementID;
        public ID GetWallID => _wallElementData.elementID;
        public bool HasWallUpgrade => _wallElementData != null;
        public bool HasRoofUpgrade => _roofElementData != null;
        public bool HasPVUpgrade => _pvElementData != null;

        /// <summary>
        /// Caps the counted wall at a height of 5. With _wallArea 200 and _height 10 the factor is
        /// 0.5, giving 100, while at height 4 the factor 1.25 is clamped to 1. A zero height
        /// divides to positive infinity, so the factor is 1.
        /// </summary>
        public float ClampedWallArea => _wallArea * Mathf.Min(1, 5 / _height);

        public override Vector3 Position => transform.position;

        public Mesh Mesh => GetComponent<MeshFilter>().sharedMesh;

        /// <summary>
        /// Marks the base element as constructed every time the component is enabled, raising the
        /// updated and constructed events and ending base construction effects; the three upgrade
        /// flags are untouched.
        /// </summary>
        private void OnEnable()
        {
            FinishConstruction();
        }
        public void SetPVGameObject(GameObject pvGameObject)
        {
            _pvPanels = pvGameObject;
            // Panels are visible only while a PV upgrade is set.
            _pvPanels.SetActive(HasPVUpgrade);
        }
        public void SetRoofData(ElementData data)
        {
            _roofData = data;
        }
        /// <summary>
        /// One-time initializer: any nonzero value among the four fields counts as already set, so
        /// a second call throws. A first call with all zeros leaves the building open to another
        /// call.
        /// </summary>
        public void SetSize(float roof, float wall, float volume, float height)
        {
            if (_roofArea != 0 || _wallArea != 0 || _volume != 0 || _height != 0)
                throw new System.InvalidOperationException("Trying to assign values to a building which was already initialized");

            _roofArea = roof;
            _wallArea = wall;
            _volume = volume;
            _height = height;
        }
        public override float CalculateCosts()
        {
            // Base maintenance scales with Volume, the PV and roof terms with RoofArea, and the
            // wall term with WallArea, which may be clamped. Example: base rate 1 and Volume 300,
            // plus a finished roof upgrade at rate 2 with RoofArea 50, give 300 + 100 = 400.
            return _elementData.MaintanceCost * Volume +
                (HasPVUpgrade && !IsPvInConstruction ? _pvElementData.MaintanceCost * RoofArea : 0) +
                (HasRoofUpgrade && !IsRoofInConstruction ? _roofElementData.MaintanceCost * RoofArea : 0) +
                (HasWallUpgrade && !IsWallInConstruction ? _wallElementData.MaintanceCost * WallArea : 0);
        }
        public override float EnergyIntake()
        {
            return _elementData.EnergyConsumption * Volume +
                (HasPVUpgrade && !IsPvInConstruction ? _pvElementData.EnergyConsumption * RoofArea : 0) +
                (HasRoofUpgrade && !IsRoofInConstruction ? _roofElementData.EnergyConsumption * RoofArea : 0) +
                (HasWallUpgrade && !IsWallInConstruction ? _wallElementData.EnergyConsumption * WallArea : 0);
        }

        /// <summary>
        /// Each Finish* call clears only its own flag; ManageMaterials restores the normal look
        /// only once all three flags are false.
        /// </summary>
        public void FinishWallConstrucion(object parameters = null)
        {
            _wallConstruction = false;
            InvokeModifiedEvent();
            ManageMaterials();
        }
        public void FinishRoofConstruction(object parameters = null)
        {
            _roofConstruction = false;
            InvokeModifiedEvent();
            ManageMaterials();
        }
        public void FinishPvConstruction(object parameters = null)
        {
            _pvConstruction = false;
            InvokeModifiedEvent();
            ManageMaterials();
        }
        /// <summary>
        /// Replacing an upgrade overwrites the data and restarts construction, so it adds nothing
        /// to cost or energy until FinishWallConstrucion runs.
        /// </summary>
        public void AddWallUpgrade(ElementData data)
        {
            _wallElementData = data;
            _wallConstruction = true;
            InvokeUpdatedEvent();
            ManageMaterials();
        }
        public void AddRoofUpgrade(ElementData data)
        {
            _roofElementData = data;
            _roofConstruction = true;
            InvokeUpdatedEvent();
            ManageMaterials();
        }
        public void AddPVUpgrade(ElementData data)
        {
            _pvElementData = data;
            _pvConstruction = true;
            // Panels are shown at once so that ManageMaterials can give them the construction
            // material.
            if (_pvPanels)
                _pvPanels.SetActive(true);
            InvokeUpdatedEvent();
            ManageMaterials();
        }
        /// <summary>
        /// Returns the removed data, or null if there was none. Pass false to change the data
        /// without raising OnElementUpdated. The construction flag is left as it was.
        /// </summary>
        public ElementData RemoveWallUpgrade(bool eventInvoke = true)
        {
            ElementData data = _wallElementData;
            _wallElementData = null;
            ManageMaterials();
            if (eventInvoke)
                InvokeUpdatedEvent();
            return data;
        }
        public ElementData RemoveRoofUpgrade(bool eventInvoke = true)
        {
            ElementData data = _roofElementData;
            _roofElementData = null;
            ManageMaterials();
            if (eventInvoke)
                InvokeUpdatedEvent();
            return data;
        }
        public ElementData RemovePVUpgrade(bool eventInvoke = true)
        {
            ElementData data = _pvElementData;
            _pvElementData = null;
            if (_pvPanels)
                _pvPanels.SetActive(false);
            ManageMaterials();
            if (eventInvoke)
                InvokeUpdatedEvent();
            return data;
        }
        /// <summary>
        /// Size, and through it BuildTime and the base-class default costs, follows the building
        /// volume.
        /// </summary>
        protected override float CalculateSize()
        {
            return _volume;
        }
        /// <summary>
        /// Buildings always report that they cannot be removed.
        /// </summary>
        protected override bool CheckIfRemovePossible()
        {
            return false;
        }

        private void CheckIfEmpty()
        {
            if (_roofArea != 0)
                throw new System.InvalidOperationException("Trying to assign area to non empty building");
        }
        /// <summary>
        /// Maps wall upgrade IDs to the shader's _WallMode values; unknown IDs fall to 0, the same
        /// value written when there is no wall upgrade.
        /// </summary>
        private int WallIDToIndex(ID id)
        {
            return id switch
            {
                ID.greenWallClimbingPlant => 1,
                ID.greenWallPlanterTouchBased => 2,
                ID.greenWallVerticalGarden => 3,
                ID.whiteWall => 4,
                _ => 0
            };
        }
        private int RoofIDToIndex(ID id)
        {
            return id switch
            {
                ID.greenRoofIntensive => 1,
                ID.greenRoofExtensive => 2,
                ID.bronwRoof => 3,
                ID.whiteRoof => 4,
                _ => 0
            };
        }
        /// <summary>
        /// Reached from every add, finish and remove path, so it must cope with any mix of flags
        /// and with panels that are missing.
        /// </summary>
        private void ManageMaterials()
        {
            //Save default materials
            if (_pvSharedMaterials == null)
            {
                // The true argument includes inactive children, so the default panel materials can
                // be captured before the panels are first shown.
                if (_pvPanels)
                    _pvSharedMaterials = _pvPanels.GetComponentInChildren<MeshRenderer>(true).sharedMaterials;
            }

            if (IsInConstruction())
            {
                //Swap materials in construction component with PV upgrade
                if (_pvElementData != null && _pvPanels)
                {
                    // Without the true argument this lookup returns only active renderers.
                    foreach (MeshRenderer meshRenderer in _pvPanels.GetComponentsInChildren<MeshRenderer>())
                    {
                        meshRenderer.sharedMaterial = _constructionMaterial;
                    }
                }
                SpawnConstructionEffects();
            }
            else
            {
                if (_pvElementData != null && _pvPanels)
                {
                    foreach (MeshRenderer meshRenderer in _pvPanels.GetComponentsInChildren<MeshRenderer>())
                    {
                        meshRenderer.sharedMaterials = _pvSharedMaterials;
                    }
                }
                // The base materials are restored first, so reading _renderer.material afterwards
                // gives a per-renderer instance of the restored material and the mode ints are set
                // on that instance.
                EndConstructionEffects();
                if (_roofElementData == null)
                    _renderer.material.SetInt("_RoofMode", 0);
                else
                    _renderer.material.SetInt("_RoofMode", RoofIDToIndex(_roofElementData.elementID));
                if (_wallElementData == null)
                    _renderer.material.SetInt("_WallMode", 0);
                else
                    _renderer.material.SetInt("_WallMode", WallIDToIndex(_wallElementData.elementID));
            }
        }

        /// <summary>
        /// Checks the three upgrade flags instead of the base construction flag, so it still runs
        /// when an upgrade starts after OnEnable has finished the base construction.
        /// </summary>
        protected override void SpawnConstructionEffects()
        {

            // Unsubscribing makes the position-triggered call one-shot; removing a handler that
            // was never added does nothing.
            OnPositionChanged -= SpawnConstructionEffects;

            if (!IsInConstruction())
                return;

            // Every material slot gets the construction material, so multi-material meshes are
            // covered completely.
            Material[] newUsedMaterials = new Material[_renderer.sharedMaterials.Length];

            for (int i = 0; i < newUsedMaterials.Length; i++)
            {
                newUsedMaterials[i] = _constructionMaterial;
            }

            _renderer.sharedMaterials = newUsedMaterials;

            // Only one effects object is created; while it exists, later calls keep it.
            if (_constructionEffectsPrefab != null && _constructionEffects == null)
            {
                _constructionEffects = Instantiate(_constructionEffectsPrefab, transform);

                Vector3 effectsPosition = GetComponent<Collider>().bounds.center;
                // Places the icon 0.75 units above the top of the collider bounds.
                effectsPosition.y += GetComponent<Collider>().bounds.size.y / 2f + 0.75f;
                _constructionEffects.transform.position = effectsPosition;
            }
        }

        private bool IsInConstruction()
        {
            return _roofConstruction || _wallConstruction || _pvConstruction;
        }
    }
}
