/*
 * Obstacle object whose only behaviour of its own is a height that depends on its variant id.
 */
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Obstacle
{
    public class ObstacleObject : GridObject
    {
        public override int Height
        {
            get
            {
                // Variants 0, 1 and 12 give 1; variants 3 and 14 give 2; variant 13 gives 3;
                // variants 2 and 4 and any unlisted variant give 10.
                switch (VariantId)
                {
                    case 0: return 1;
                    case 1: return 1;
                    case 2: return 10;
                    case 3: return 2;
                    case 4: return 10;
                    case 12: return 1;
                    case 13: return 3;
                    case 14: return 2;
                    default: return 10;
                }
            }
        }
    }
}
