namespace BrivoRo.Animo.Grid
{
    /// <summary>
    /// The result of an attempt to place an item on a cell in the grid.
    /// </summary>
    public enum PlacementResults
    {
        /// <summary>
        /// Placed is the default value, so an uninitialized PlacementResults reads as a successful
        /// placement.
        /// </summary>
        Placed,
        /// <summary>
        /// The placement was not accepted
        /// </summary>
        NotPlaced,
        /// <summary>
        /// The placement was destroyed, e.g. a block event has fallen into deep water
        /// </summary>
        Destroyed,
        /// <summary>
        /// No placement was tried, e.g. there was no position to place on
        /// </summary>
        Unknown
    }
}
