namespace BrivoRo.Animo.HeuristicAI
{
    /// <summary>
    /// Scripted behaviours a character can follow instead of a supplied action; see
    /// HeuristicBehaviourExtensions.DecideAction.
    /// </summary>
    public enum HeuristicBehaviours
    {
        None,
        StandStill,
        MoveRandomly,
        ChopTreesWithAxe,
        WaterAllFlowers,
        CrystalChopper,
        SmackBallsWithBat
    }
}
