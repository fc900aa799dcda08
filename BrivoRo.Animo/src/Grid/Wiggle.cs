using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Grid
{
    /// <summary>
    /// Pairs a probability with a step offset; a default instance has zero chance and zero amount.
    /// </summary>
    public struct Wiggle
    {
        /// <summary>
        /// The chance of wiggling for character's actions.
        /// Amount is added the environment wiggle value if a characters position gets calculated.
        /// Keep it low, some value between 0.05 and 0.2 are used.
        /// </summary>
        public float Chance;
        /// <summary>
        /// Added to the environment's wiggle value when a position is calculated, so it can be
        /// negative or zero.
        /// </summary>
        public int Amount;

        /// <summary>
        /// Stores both values as given, with no clamping of the chance to any range.
        /// </summary>
        public Wiggle(float chance, int amount)
        {
            Chance = chance;
            Amount = amount;
        }
    }

    /// <summary>
    /// Selects which kind of motion a Wiggle applies to: character steps, block heights or item
    /// landings.
    /// </summary>
    public enum WiggleTypes
    {
        /// <summary>
        /// Chance for a perpendicular steps by a character.
        /// </summary>
        Character,
        /// <summary>
        /// Chance to fly up or down an extra block.
        /// </summary>
        Block,
        /// <summary>
        /// Chance for a perpendicular landing of a thrown item.
        /// </summary>
        Item
    }
}
