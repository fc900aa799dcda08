namespace BrivoRo.Animo.Objects.Items
{
    public enum FireInteractions
    {
        /// <summary>
        /// Standard extinguish interaction type, that is triggered for all agents if an item with has the fire running on itself.
        /// </summary>
        Extinguish
    }
}
