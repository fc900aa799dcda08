namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Dummy class to allow readonly members and parameters.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
