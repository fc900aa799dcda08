namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Movements the the player can control.
    /// </summary>
    public enum CharacterActions
    {
        /// <summary>
        /// Wait is the default action, so an unset action does nothing.
        /// </summary>
        Wait,
        Forward,
        TurnRight,
        TurnLeft,
        TurnAround,
        Grab,
        Use
    }
}
