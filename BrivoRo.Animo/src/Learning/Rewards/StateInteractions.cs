namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// These observations(w/o any other observation for now) tell an agent how long he is in an state.
    /// Also for changes of the states.
    /// </summary>
    public enum StateInteractions
    {
        /// <summary>
        /// BecomeState marks a change into a state; BeState marks each period spent in it.
        /// </summary>
        BecomeState,
        BeState
    }
}
