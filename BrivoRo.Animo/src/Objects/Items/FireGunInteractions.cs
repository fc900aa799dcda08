namespace BrivoRo.Animo.Objects.Items
{
    public enum FireGunInteractions
    {
        /// <summary>
        /// Happens if an agent uses the fire gun to extinguish fire.
        /// </summary>
        SprayTarget,
        Destroy
    }
}
