namespace BrivoRo.Animo.Objects.Items
{
    public enum FluteInteractions
    {
        /// <summary>
        /// Standard interaction type, that is triggered for all agents.
        /// </summary>
        Play,
        /// <summary>
        /// If used on another character.
        /// </summary>
        Hypnotize,
        Destroy
    }
}
