namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// All states an agent might be in.
    /// </summary>
    public enum CharacterStates
    {
        /// <summary>
        /// None is the default and is distinct from Ok, so an unset state differs from a normal
        /// one.
        /// </summary>
        None,
        Ok,
        InDeepWater,
        Stunned,
        Hypnotized
    }
}
