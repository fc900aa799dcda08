namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Base priorities that items add their Info.BasePriority to. As everywhere in a step, lower
    /// values resolve earlier: Normal is the priority of a character's plain use, High resolves
    /// after it and Extreme2 after everything a character does.
    /// </summary>
    public static class IntentPriority
    {
        public const int Normal = Simulation.Intents.IntentPriority.UseItem;

        public const int High = 3000;

        public const int Extreme2 = 5000;
    }
}
