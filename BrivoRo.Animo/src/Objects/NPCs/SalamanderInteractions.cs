namespace BrivoRo.Animo.Objects.NPCs
{
    public enum SalamanderInteractions
    {
        /// <summary>
        /// Happens if agents' movements where validated and a NPC will move towards to the agent, but not attack.
        /// </summary>
        Pet,
        /// <summary>
        /// Feed is distinct from Pet, which covers approach without attack.
        /// </summary>
        Feed,
        Destroy
    }
}
