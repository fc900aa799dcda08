namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Marks who is the source of the observation, e.g. the an item the agent interactes with or another character that interactes with the agent.
    /// </summary>
    public enum RewardSources
    {
        /// <summary>
        /// None is the default, meaning no source has been assigned.
        /// </summary>
        None,
        Intrinsic,
        Item,
        Character
    }
}
