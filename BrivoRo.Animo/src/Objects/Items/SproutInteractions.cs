namespace BrivoRo.Animo.Objects.Items
{
    public enum SproutInteractions
    {
        /// <summary>
        /// Happens if agent moves away.
        /// </summary>
        MakeGrow,
        Destroy
    }
}
