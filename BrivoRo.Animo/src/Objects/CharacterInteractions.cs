namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Unspecific character interactions.
    /// </summary>
    public enum CharacterInteractions
    {
        /// <summary>
        /// Hug is the default interaction.
        /// </summary>
        Hug,
        CauseOtherAnimoToBecome
    }
}
