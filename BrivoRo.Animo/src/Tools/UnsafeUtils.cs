/*
 * Reinterprets the bytes of one unmanaged value as another type of the same size, throwing when
 * the sizes differ.
 */
using System;
using System.Runtime.CompilerServices;

namespace BrivoRo.Animo.Tools
{
    internal class UnsafeUtils
    {
        public static unsafe TOut ReinterpretCast<TIn, TOut>(TIn value)
            where TIn : unmanaged
            where TOut : unmanaged
        {
            if (sizeof(TIn) != sizeof(TOut)) throw new Exception("Unsafe Cast Mismatch");
            return *(TOut*) &value;
        }
    }
}
