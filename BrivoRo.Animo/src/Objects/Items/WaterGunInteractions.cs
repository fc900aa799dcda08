namespace BrivoRo.Animo.Objects.Items
{
    public enum WaterGunInteractions
    {
        /// <summary>
        /// Happens if an agent uses the water gun to put out fire, ignite fire or water flowers.
        /// </summary>
        SprayTarget,
        Destroy
    }
}
