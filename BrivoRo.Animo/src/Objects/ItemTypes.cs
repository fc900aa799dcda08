namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Items can be held, but do only generate one-time events.
    /// </summary>
    public enum ItemTypes
    {
        /// <summary>
        /// Item is the default type; Agent is used only for pushing a character.
        /// </summary>
        Item,
        Medium,
        NPC,

        /// <summary>
        /// Exists only for pushing the character.
        /// </summary>
        Agent,
        Instrument
    }
}
