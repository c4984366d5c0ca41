using System;
using Xamarin.Forms;

namespace ALTALIX.Helpers
{
    /// <summary>
    /// Converters Class.
    /// </summary>
    public class Converters
    {
        /// <summary>
        /// Converts to boolean.
        /// </summary>
        /// <param name="strValue">The value.</param>
        /// <returns>A Boolean value.</returns>
        public static Boolean ConvertToBoolean(String strValue)
        {
            // Any string that does not parse as "true" or "false", including null, gives false.
            if (Boolean.TryParse(strValue, out Boolean blnValue)) { return blnValue; } else { return false; }
        }

        /// <summary>
        /// Converts to decimal.
        /// </summary>
        /// <param name="strValue">The value.</param>
        /// <returns>A Decimal value.</returns>
        public static Decimal ConvertToDecimal(String strValue)
        {
            // -1 is the failure value, so a genuine -1 input cannot be told apart from a parse
            // failure.
            if (Decimal.TryParse(strValue, out Decimal decValue)) { return decValue; } else { return -1; }
        }

        /// <summary>
        /// Converts to integer.
        /// </summary>
        /// <param name="strValue">The value.</param>
        /// <returns>An Integer value.</returns>
        public static Int32 ConvertToInteger(String strValue)
        {
            // Values beyond Int32 range fail to parse and also return -1.
            if (Int32.TryParse(strValue, out Int32 intValue)) { return intValue; } else { return -1; }
        }

        /// <summary>
        /// Converts to long.
        /// </summary>
        /// <param name="strValue">The value.</param>
        /// <returns>A long value.</returns>
        public static long ConvertToLong(String strValue)
        {
            // Like the others, unparsable or out-of-range input returns -1.
            if (long.TryParse(strValue, out long lngValue)) { return lngValue; } else { return -1; }
        }
    }
}
