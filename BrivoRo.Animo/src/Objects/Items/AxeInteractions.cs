namespace BrivoRo.Animo.Objects.Items
{
    public enum AxeInteractions
    {
        /// <summary>
        /// Happens if an agent uses the axe to destroy a sprout, flower or a tree.
        /// </summary>
        ChopTarget,
        /// <summary>
        /// Happens if agent uses the axe to destroy a block.
        /// </summary>
        SwingMiss,
        /// <summary>
        /// ChopTarget hits plants; a swing at a block is reported as SwingMiss.
        /// </summary>
        Destroy
    }
}
