namespace BrivoRo.Animo.Learning.Observations
{
    /// <summary>
    /// Types for different types of affinity relationships between different agents.
    /// </summary>
    public enum AffinityType
    {
        /// <summary>
        /// The default value means no affinity relationship.
        /// </summary>
        None,
        /// <summary>
        /// For example used if there is a fear of the salamander.
        /// </summary>
        Item,
        /// <summary>
        /// For example used if the other character is attached to the salamander.
        /// </summary>
        Character
    }
}
