using System;

namespace Taldatec.Extensions.Enum
{
    public static class EnumExtension
    {
        /// <summary>
        /// Test if the value of the current enum resides in the parameter array
        /// </summary>
        public static bool IsOneOf<T>(
            this System.Enum src,
            T[] enums)
        {
            foreach (var item in enums)
            {
                if (src.Equals(item))
                    return true;
            }

            return false;
        }


        public static T Next<T>(this T src) where T : System.Enum
        {
            T[] values = (T[])System.Enum.GetValues(typeof(T));
            // IndexOf gives -1 for a value not declared in T, so such a value yields the first
            // value, as does the last.
            int nextIndex = Array.IndexOf(values, src) + 1;
            return (values.Length == nextIndex) ? values[0] : values[nextIndex];
        }
    }
}
