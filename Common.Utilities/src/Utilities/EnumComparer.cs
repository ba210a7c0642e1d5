using System;
using System.Collections;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// A helper class to enable sorting of enums by the underlying enum strings.
    /// </summary>
    public class EnumComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Both arguments must be enum values; null or any other type throws ArgumentException,
            // so mixed collections cannot be sorted.
            if (!(x is Enum) || !(y is Enum))
                throw new ArgumentException("Object is not an Enum type.");
            
            // Compares names with culture-sensitive string comparison, so order is by name, not by
            // numeric value.
            return x.ToString().CompareTo(y.ToString());
        }

        #endregion
    }
}
