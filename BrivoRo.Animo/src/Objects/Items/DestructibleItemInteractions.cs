namespace BrivoRo.Animo.Objects.Items
{
    public enum DestructibleItemInteractions
    {
        /// <summary>
        /// Standard interaction type, that is triggered for all agents if an item with such a hit state is destroyed by a collision.
        /// </summary>
        Destroy
    }
}
