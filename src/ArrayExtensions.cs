using System;

namespace SetupAndCalibration
{
    static class ArrayExtensions
    {
        //copy of length elements of data, from index on.
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
