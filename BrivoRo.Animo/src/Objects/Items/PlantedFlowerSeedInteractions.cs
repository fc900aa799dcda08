/*
 * Planted-seed interactions; MakeGrow is zero, so it is the default.
 */
namespace BrivoRo.Animo.Objects.Items
{
    public enum PlantedFlowerSeedInteractions
    {
        MakeGrow,
        Destroy
    }
}
