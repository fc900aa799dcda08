namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Unspecific movements without a target.
    /// Needs to be thrown before the movement event is executed, but after it is validated. 
    /// </summary>
    public enum MovementInteractions
    {
        /// <summary>
        /// Grouped as relative movement, stepping on or off, staying put, and proximity or facing.
        /// </summary>
        MoveTowards,
        MoveAway,
        MoveUp,
        MoveDown,

        StepOn,
        StepOff,
        StandingOn,
        StandingStill,

        BeingCloseTo,
        Facing,

        /// <summary>
        /// Reported when movement is rejected, as opposed to a movement that is validated.
        /// </summary>
        MoveFail
    }
}
