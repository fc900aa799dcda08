namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Does not need grounding, because the agent action get processed first for most objects.
    /// For example: pick an item up (and destroying it) then trigger the passive item action afterwards.
    /// </summary>
    public enum ActionInteractions
    {
        /// <summary>
        /// Hold is the default value; the Fail members pair with the successful Pickup, Drop and
        /// use outcomes.
        /// </summary>
        Hold,
        Pickup,
        Drop,
        Destroy,
        Talk,
        PickupFail,
        DropFail,
        UseFail
    }
}
