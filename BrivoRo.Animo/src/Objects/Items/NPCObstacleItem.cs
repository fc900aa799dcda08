/*
 * An Item type that adds no behaviour of its own.
 */
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class NPCObstacleItem : Item
    {
    }
}
