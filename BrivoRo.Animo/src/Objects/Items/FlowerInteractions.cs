namespace BrivoRo.Animo.Objects.Items
{
    public enum FlowerInteractions
    {
        /// <summary>
        /// If character moves onto the same cell.
        /// </summary>
        Gift,
        /// <summary>
        /// Gift happens on sharing a cell; the others are lifecycle changes.
        /// </summary>
        Wilt,
        MakeSeed,
        Destroy
    }
}
