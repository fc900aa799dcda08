/*
 * Grid object type that adds nothing of its own; all behaviour comes from GridObject.
 */
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.NpcObstacle
{
    public class NpcObstacleObject : GridObject
    {
    }
}
