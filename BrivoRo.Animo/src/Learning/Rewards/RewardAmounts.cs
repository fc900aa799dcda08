namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Default reward amounts, use for compatibility and consistency across different games and observations.
    /// </summary>
    public enum RewardAmounts
    {
        /// <summary>
        /// The underlying values are the reward numbers themselves, so casting to int gives the
        /// amount, e.g. Minus10 gives -10.
        /// </summary>
        None = 0,

        Minus100 = -100,
        Minus10 = -10,
        Minus1 = -1,

        Plus1 = 1,
        Plus10 = 10,
        Plus100 = 100
    }
}
