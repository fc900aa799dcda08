namespace BrivoRo.Animo.Objects.Items
{
    public enum FakeAgentInteractions
    {
        /// <summary>
        /// Standard hug interaction, will do nothing in simulation.
        /// </summary>
        Hug,
        /// <summary>
        /// Destroy is the only interaction with an effect in the simulation.
        /// </summary>
        Destroy
    }
}
