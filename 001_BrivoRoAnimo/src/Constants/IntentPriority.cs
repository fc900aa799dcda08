namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Base priorities that items add their Info.BasePriority to. As everywhere in a step, lower
    /// values resolve earlier, so a higher priority is a smaller number: Normal is the priority of
    /// a character's plain use, High resolves before it, and Extreme2 before anything else.
    /// </summary>
    public static class IntentPriority
    {
        public const int Normal = Simulation.Intents.IntentPriority.UseItem;

        public const int High = Normal - 500;

        public const int Extreme2 = -2000;
    }
}
