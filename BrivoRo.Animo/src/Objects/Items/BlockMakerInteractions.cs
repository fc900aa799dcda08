namespace BrivoRo.Animo.Objects.Items
{
    public enum BlockMakerInteractions
    {
        MakeBlock,
        MakeBlockUnder,
        MakeBlockAtHeight,
        MakeBlockBeside,
        /// <summary>
        /// Commonly happens if trying to create a block at the placement beside the owner.
        /// </summary>
        MakeBlockFail,
        Destroy
    }
}
