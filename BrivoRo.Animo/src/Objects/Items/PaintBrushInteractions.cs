namespace BrivoRo.Animo.Objects.Items
{
    public enum PaintBrushInteractions
    {
        /// <summary>
        /// Happens if an agent uses the paint gun to paint the environment.
        /// </summary>
        PaintOnCell,
        PaintUnderTarget,
        PaintAtHeight,
        /// <summary>
        /// Happens if agent tries paint at the placement beside the owner.
        /// </summary>
        PaintBeside,

        PaintFailed,
        Destroy
    }
}
