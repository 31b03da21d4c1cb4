using UnityEngine;

namespace Taldatec.CoAdapt
{
    /// <summary>
    /// Shows a field in the inspector only while another field of the same object holds the given value.
    /// </summary>
    public class ConditionalHideAttribute : PropertyAttribute
    {
        public readonly string ConditionalSourceField;
        public readonly object CompareValue;

        public ConditionalHideAttribute(string conditionalSourceField, object compareValue)
        {
            ConditionalSourceField = conditionalSourceField;
            CompareValue = compareValue;
        }
    }
}
