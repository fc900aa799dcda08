namespace BrivoRo.Animo.Objects.Items
{
    public enum SnowballHeapInteractions
    {
        /// <summary>
        /// If an agent picks up (and destroys this item) and get a new large snowball.
        /// </summary>
        GetSnowball,
        Destroy
    }
}
