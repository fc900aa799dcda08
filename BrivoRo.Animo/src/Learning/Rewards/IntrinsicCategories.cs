namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Some unspecific observations, that are not directly triggered by the player.
    /// </summary>
    public enum IntrinsicCategories
    {
        /// <summary>
        /// None is the default, meaning the observation has no intrinsic category.
        /// </summary>
        None,
        Movement,
        Actions,
        State
    }
}
