namespace BrivoRo.Animo.Grid
{
    /// <summary>
    /// Different types of materials the ground can be made of.
    /// </summary>
    public enum GroundMaterials
    {
        /// <summary>
        /// None is the only member IsWater reports as false besides any unlisted value.
        /// </summary>
        None,
        ShallowWater,
        DeepWater,
        Ground,
        /// <summary>
        /// Outside the grid.
        /// </summary>
        Unknown
    }

    public static class GroundMaterialsExtensions
    {
        /// <summary>
        /// Returns true if this is the water material.
        /// </summary>
        /// <param name="mat">The ground material to check.</param>
        /// <returns>True if this is the water material or false otherwise.</returns>
        public static bool IsWater(this GroundMaterials mat)
        {
            // Both water depths count as water; any other value, including None, falls through to
            // false.
            return mat switch
            {
                GroundMaterials.ShallowWater => true,
                GroundMaterials.DeepWater => true,
                _ => false,
            };
        }
    }
}
