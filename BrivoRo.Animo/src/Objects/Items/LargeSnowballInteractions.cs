using System.Linq;

namespace BrivoRo.Animo.Objects.Items
{
    public enum LargeSnowballInteractions
    {
        /// <summary>
        /// If pushed by a character towards this direction.
        /// </summary>
        PushTowards,
        /// <summary>
        /// If pushed by a character away from this direction.
        /// </summary>
        PushAway,
        /// <summary>
        /// If pushed by a character on top.
        /// </summary>
        PushOnto,
        Destroy
    }
}
