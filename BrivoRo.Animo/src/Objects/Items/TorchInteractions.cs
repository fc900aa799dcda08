namespace BrivoRo.Animo.Objects.Items
{
    public enum TorchInteractions
    {
        /// <summary>
        /// Standard interaction type, that is triggered when lit.
        /// </summary>
        Lit,
        PutOut,
        Destroy
    }
}
