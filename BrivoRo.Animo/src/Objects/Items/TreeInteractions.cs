namespace BrivoRo.Animo.Objects.Items
{
    public enum TreeInteractions
    {
        /// <summary>
        /// Happens if a character interacts with an established tree.
        /// </summary>
        MakeGrow,
        Destroy
    }
}
