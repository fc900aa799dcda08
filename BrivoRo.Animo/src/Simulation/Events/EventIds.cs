namespace BrivoRo.Animo.Simulation.Events
{
    /// <summary>
    /// Possible event types
    /// </summary>
    public enum EventIds
    {
        /// <summary>
        /// None is the default event id; order sets the values, so new ids belong at the end.
        /// </summary>
        None,

        // Successful events.
        SteppedOnto,

        Collected,
        DestroyedObject,
        DestroyedBlock,
        Created,
        CreatedBlock,
        Used,

        FellInDeepWater,

        StunnedOther,

        /// <summary>
        /// Movement fails, if character does not move to another block.
        /// </summary>
        StayedOnSameBlock,

        MovedSelf,
        TurnedSelf,
        MovedObject,

        Planted,
        Ignited,
        HitWithBat,
        SprayedWaterOn,
        Ate,
        Kicked,
        Threw,
        HitWithProjectile,

        Hurt,

        Silenced,

        Fed,

        TurnPassed,

        /// <summary>
        /// Push fails, if character does not push another obj.
        /// </summary>
        PushFailed,
        HitWithSnowball,

        SteppedOff,

        /// <summary>
        /// Move fails, for example if you want to move up, but there is no block above you.
        /// </summary>
        MovedSelfFail,

        PickedUp,
        Dropped,
        PickupFailed,
        DropFailed,
        UseFailed,
        StateChanged,

        /// <summary>
        /// Landed and BouncedOn mirror the ball's LandOn and BounceOn interactions.
        /// </summary>
        Landed,
        BouncedOn,
        FailMakeBlock,
        MadeGrow,
        Wilted,
        CausedStateChange,
        PaintFailed,
        DigBlockFailed
    }
}
