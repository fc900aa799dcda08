namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Dummy class to allow embedding source from a source generator
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
