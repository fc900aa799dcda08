/*
 * Object type identifiers numbered implicitly by position, from None at zero upward; adding a
 * member anywhere but the end renumbers every member after it.
 */
namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Unique IDs of all objects in Animo.
    /// </summary>
    public enum TypeIds
    {
        /// <summary>
        /// Zero, the default, so an unset TypeIds field reads as None.
        /// </summary>
        None,
        Character,
        Axe,
        BlockMaker,
        FakeAgent,
        Flute,
        Sprout,
        Tree,
        AppleTree,
        Crystal,
        WaterGun,
        Apple,
        FireGun,
        Bat,
        Ball,
        Flower,
        FlowerSeed,
        PlantedFlowerSeed,
        Fire,
        Salamander,
        Obstacle,
        BounceResolution,
        Dog,
        NPCObstacle,
        LargeSnowball,
        SnowPal,
        SmallSnowball,
        SnowballHeap,
        Shovel,
        DestructibleObj,
        WiltedFlower,
        Torch,
        PaintRed,
        PaintBlue,
        PaintBrushRed,
        PaintBrushBlue
    }
}
