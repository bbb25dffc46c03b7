/*
 * Two text-to-number helpers that return 0 where the text holds no usable number.
 */
using System.Globalization;

namespace LANNOTRA
{
    public static class Utility
    {
        //empty or bad text gives 0
        public static float Str2Float(string text)
        {
            float value;
            // The current culture decides the decimal separator here, unlike the invariant culture
            // used for the module's commands.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return value;
            return 0;
        }

        //"A2.07" gives 207
        public static int ToFirmware(string firmware)
        {
            string digits = string.Empty;
            // Letters and dots are dropped and all digits are joined in order, so "V1.2.3" gives
            // 123.
            foreach (char c in firmware)
                if (char.IsDigit(c))
                    digits += c;
            return digits.Length > 0 ? int.Parse(digits) : 0;
        }
    }
}
