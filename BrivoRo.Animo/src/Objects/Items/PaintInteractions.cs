/*
 * Paint interaction kinds; Clean is the only member, with value zero.
 */
namespace BrivoRo.Animo.Objects.Items
{
    public enum PaintInteractions
    {
        Clean
    }
}
