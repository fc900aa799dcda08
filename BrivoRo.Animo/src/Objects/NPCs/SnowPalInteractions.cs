namespace BrivoRo.Animo.Objects.NPCs
{
    public enum SnowPalInteractions
    {
        /// <summary>
        /// Standard hug interaction, will not trigger anything on the snow pal.
        /// </summary>
        Hug,
        /// <summary>
        /// Hug gets done and snow pal gets made with add condition (turn passed or character on same position).
        /// </summary>
        Make,
        /// <summary>
        /// Snow pal destroyed from character's hit state (character or large snowball on same block).
        /// </summary>
        Damage,
        Destroy
    }
}
