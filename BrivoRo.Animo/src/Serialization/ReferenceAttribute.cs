using System;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Marks a member that points at another object of the same grid, or at the grid itself. It
    /// is saved as the object's InstanceId (a list as the ids, the grid as "parent") and set to
    /// the loaded object once the whole grid is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ReferenceAttribute : Attribute
    {
    }
}
