/*
 * Contract for a holder of one item that can release it.
 */
namespace BrivoRo.Animo.Objects
{
    public interface IAgent
    {
        Item HeldItem { get; }
        bool ReleaseItem(bool placeOff);
    }
}
