/*
 * Internal contract for items that accept or refuse holding and release.
 */
namespace BrivoRo.Animo.Objects
{
    interface IItem
    {
        bool TryHold(IAgent newHolder);
        bool TryRelease(bool force);
    }
}
