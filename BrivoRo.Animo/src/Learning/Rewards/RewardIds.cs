/*
 * Reward identifiers numbered implicitly by position, so inserting or reordering members changes
 * the numbers of every later member.
 */
namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// All possible observations.
    /// </summary>
    public enum RewardIds
    {
        /// <summary>
        /// As the first member, None is zero, the default of any unset field.
        /// </summary>
        None,

        // Movement
        GotCloser,
        GotFarther,
        GotHigher,
        GotLower,
        FellInDeepWater,

        // Actions
        Held,
        Used,
        DestroyedObject,
        DestroyedBlock,

        // Unspecific actions
        SteppedOnto,
        StoodOn,
        Collected,

        // State
        StunnedOther,
        IsStunned,
        SpendingTime,
        Created,
        CreatedBlock,
        StayedOnSameBlock,
        Planted,
        Ignited,

        // Sub-objects
        HitWithBat,
        SprayedWaterOn,
        Kicked,
        Threw,
        HitWithBall,

        /// <summary>
        /// No section comment covers Hurt onward; grouping comments never affect the values.
        /// </summary>
        Hurt,
        MoveCloserToOtherAgents,
        UseItemOnAgent,
        PushFail,
        HitWithSnowball
    };
}
