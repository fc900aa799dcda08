namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Base priorities that items add their Info.BasePriority to. Lower values resolve earlier in a
    /// step, so an intent of a higher priority acts later and its effect wins: Normal acts with
    /// the objects a step creates, High with a character's plain use (where a bat meets a ball in
    /// flight), and Extreme2 after both.
    /// </summary>
    public static class IntentPriority
    {
        public const int Normal = Simulation.Intents.IntentPriority.CreateObject;

        public const int High = Simulation.Intents.IntentPriority.UseItem;

        public const int Extreme2 = 2 * High;
    }
}
