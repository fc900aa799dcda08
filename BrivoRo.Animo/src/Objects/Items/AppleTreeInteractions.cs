namespace BrivoRo.Animo.Objects.Items
{
    public enum AppleTreeInteractions
    {
        /// <summary>
        /// Gets called if the apple tree makes is destroyed or makes it eligible for removal due of not having any apples left.
        /// </summary>
        Shake,
        /// <summary>
        /// Shake covers both destruction and running out of apples.
        /// </summary>
        Destroy
    }
}
