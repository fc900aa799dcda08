namespace BrivoRo.Animo.Objects.Items
{
    public enum ShovelInteractions
    {
        /// <summary>
        /// Happens if an agent uses the shovel to destroy ground cells.
        /// </summary>
        DigBlock,
        DigBlockUnder,
        DigBlockAtHeight,
        /// <summary>
        /// Commonly happens if trying to create a block at the placement beside the owner.
        /// </summary>
        DigBlockBeside,

        DigBlockFail,
        Destroy
    }
}
