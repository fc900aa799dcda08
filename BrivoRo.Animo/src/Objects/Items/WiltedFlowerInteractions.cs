/*
 * Destroy is the only wilted-flower interaction, with value zero.
 */
namespace BrivoRo.Animo.Objects.Items
{
    public enum WiltedFlowerInteractions
    {
        Destroy
    }
}
