namespace BrivoRo.Animo.Objects.NPCs
{
    public enum DogInteractions
    {
        /// <summary>
        /// Happens if agents' movements where validated and a NPC will move towards to the agent, but not attack.
        /// </summary>
        Pet,
        Destroy
    }
}
