namespace Taldatec.CoAdapt.MapEditor
{
    /// <summary>
    /// Layer masks of the map's objects: layer 0 holds point elements (trees, shrubs), 6 buildings,
    /// 8 ground areas (grass, sand, roads, the ground itself) and 10 water.
    /// </summary>
    public enum LayerMaskBase
    {
        SelectableMask = (1 << 0) | (1 << 6) | (1 << 8) | (1 << 10),
        BuildingLayerMask = 1 << 6,
        AreaElementLayerMask = 1 << 8,
        /// <summary>
        /// Ground areas and water only; buildings and point elements are left out of the
        /// temperature grid.
        /// </summary>
        TemperatureGridMask = (1 << 8) | (1 << 10)
    }
}
