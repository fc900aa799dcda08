namespace BrivoRo.Animo.Objects.Items
{
    public enum BatInteractions
    {
        /// <summary>
        /// Happens if an agent hits another agent with the bat.
        /// </summary>
        HitTarget,
        /// <summary>
        /// Happens if an agent uses the bat to destroy a sprout, flower or a tree.
        /// </summary>
        HitTargetOnto,
        /// <summary>
        /// SwingMiss is used when the bat hits neither an agent nor a plant.
        /// </summary>
        SwingMiss,
        Destroy
    }
}
