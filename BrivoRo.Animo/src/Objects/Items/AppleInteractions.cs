namespace BrivoRo.Animo.Objects.Items
{
    public enum AppleInteractions
    {
        /// <summary>
        /// Happens if the apple is placed onto one of the four cells infront/behind or left/right to the owner cell.
        /// </summary>
        PlantOn,
        /// <summary>
        /// Happens if the apple is placed diagonally.
        /// </summary>
        PlantBeside,
        /// <summary>
        /// Destroy follows both planting cases, which differ only in orthogonal versus diagonal
        /// placement.
        /// </summary>
        Destroy
    }
}
