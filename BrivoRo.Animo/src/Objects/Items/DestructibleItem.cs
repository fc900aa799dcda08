/*
 * Declares an item type that adds nothing to the behaviour it inherits from Item.
 */
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class DestructibleItem : Item
    {
    }
}
