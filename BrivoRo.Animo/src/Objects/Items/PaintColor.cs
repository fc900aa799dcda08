/*
 * Two paint colors; Blue is zero, so it is the default.
 */
namespace BrivoRo.Animo.Objects.Items
{
    public enum PaintColor
    {
        Blue,
        Red
    }
}
