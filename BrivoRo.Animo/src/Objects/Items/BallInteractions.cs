using System.Linq;

namespace BrivoRo.Animo.Objects.Items
{
    public enum BallInteractions
    {
        /// <summary>
        /// Kick and Throw start a flight; LandOn and BounceOn describe its end.
        /// </summary>
        Kick,
        Throw,
        HitTarget,

        /// <summary>
        /// Ball lands on the ground from above.
        /// </summary>
        LandOn,
        /// <summary>
        /// Ball bounces up from an high impact.
        /// </summary>
        BounceOn,
        Destroy
    }
}
