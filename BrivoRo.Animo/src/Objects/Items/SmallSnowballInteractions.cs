namespace BrivoRo.Animo.Objects.Items
{
    public enum SmallSnowballInteractions
    {
        HitTarget,
        /// <summary>
        /// Thrown agent.
        /// </summary>
        Throw,
        Destroy
    }
}
