/*
 * Copies length elements starting at offset into a new array; out-of-range bounds throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace ModuleControl.PkgStdLib
{
    public static class Extensions
    {
        public static T[] SubArray<T>(this T[] array, int offset, int length)
        {
            return new List<T>(array).GetRange(offset, length).ToArray();
        }

    }
}
