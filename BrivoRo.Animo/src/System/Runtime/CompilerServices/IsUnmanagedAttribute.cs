namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Dummy class to allow the unmanaged constraint
    /// </summary>
    internal sealed class IsUnmanagedAttribute : Attribute { }
}
