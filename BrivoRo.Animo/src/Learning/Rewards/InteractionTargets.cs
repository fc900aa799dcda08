namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Marks what is target of the observation.
    /// </summary>
    public enum InteractionTargets
    {
        /// <summary>
        /// Anything is the default target; Nothing is a separate explicit member at the end.
        /// </summary>
        Anything,
        Items,
        GroundTargets,
        Characters,
        /// <summary>
        /// Targeted one of: Creator, Destructor, Ground Event, Obstacle Event, NPC Obstacle Event, Destructible Event.
        /// </summary>
        Block,
        /// <summary>
        /// States and Heights target conditions rather than objects in the world.
        /// </summary>
        States,
        Heights,
        Nothing
    }
}
