/*
 * Declares the attribute the C# compiler uses to record nullable reference annotations as flag
 * bytes.
 */
using System;

#nullable enable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps a single flag in a one-element array, so both constructors fill the same array
        /// field.
        /// </summary>
        public NullableAttribute(byte value) =>
            NullableFlags = new byte[] { value };

        public NullableAttribute(byte[] value) =>
            NullableFlags = value;
    }
}
