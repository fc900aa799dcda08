namespace BrivoRo.Animo.Objects.Items
{
    public enum CrystalInteractions
    {
        /// <summary>
        /// No matter where the crystal is stepped on or what object is on the cell.
        /// The crystal will disappear and the agent will get rewarded.
        /// </summary>
        Collect
    }
}
