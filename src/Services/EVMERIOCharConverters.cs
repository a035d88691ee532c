/*
 * Replaces German letters, the section sign and the apostrophe with the two-character sequences
 * listed below, and back again. It also parses number strings that may use either a point or a
 * comma as the decimal separator. Each converter is a fixed chain of replacements whose order
 * matters. The number parser tries three readings of the input and picks the first one that
 * formats back to it or still shows a fraction.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using Android.Content;

// from Differnt Char Sets to UTF-8
namespace AlvaVel.Services
{
    public class EVMERIOCharConverters
    {
        public string ConverterToUTF8(string CRequester)
        {
            string retVal = "";

            // Regex.Replace treats each pattern as a regular expression, but none of these contain
            // special characters, so they act as literal replacements. A null input throws here.
            retVal = Regex.Replace(CRequester, @"Ã„", @"Ä");
            retVal = Regex.Replace(retVal, @"Ã–", @"Ö");
            retVal = Regex.Replace(retVal, @"Ãœ", @"Ü");

            retVal = Regex.Replace(retVal, @"Ã¤", @"ä");
            retVal = Regex.Replace(retVal, @"Ã¶", @"ö");
            retVal = Regex.Replace(retVal, @"Ã¼", @"ü");

            retVal = Regex.Replace(retVal, @"Â§", @"§");

            retVal = Regex.Replace(retVal, @"ÃŸ", @"ß");

            // This runs after all the two-character sequences, so only a "Ã" left on its own
            // becomes "ß". Running it earlier would break those sequences before they are matched.
            retVal = Regex.Replace(retVal, @"Ã", @"ß");

            retVal = Regex.Replace(retVal, @"â", @"'");

            return retVal;
        }

        // from UTF-8 to Differnt Char Sets

        public string ConverterFromUTF8(string CRequester)
        {
            string retVal = "";

            // Each character here maps to the sequence that ConverterToUTF8 turns back into it,
            // e.g. "ö" becomes "Ã¶" and then "ö" again. None of the later rules touches the text
            // an earlier rule inserted.
            retVal = Regex.Replace(CRequester, @"Ä", @"Ã„");
            retVal = Regex.Replace(retVal, @"Ö", @"Ã–");
            retVal = Regex.Replace(retVal, @"Ü", @"Ãœ");

            retVal = Regex.Replace(retVal, @"ä", @"Ã¤");
            retVal = Regex.Replace(retVal, @"ö", @"Ã¶");
            retVal = Regex.Replace(retVal, @"ü", @"Ã¼");

            retVal = Regex.Replace(retVal, @"§", @"Â§");

            retVal = Regex.Replace(retVal, @"ß", @"ÃŸ");

            retVal = Regex.Replace(retVal, @"'", @"â");

            return retVal;
        }

        /// <summary>
        /// A null input throws at the Length check, and an empty one gives 0.0.
        /// </summary>
        public double ConvertToDouble(string InputString)
        {
            if (InputString.Length == 0)
                return 0.0;
            else
            {
                bool isDecimal = false;

                if (InputString.Contains(".") || InputString.Contains(","))
                    isDecimal = true;

                //Try double
                double.TryParse(InputString, out double doubCon);

                //Try Komma
                double.TryParse(InputString.Replace(".", ","), out double doubConK);

                //Try Point
                double.TryParse(InputString.Replace(",", "."), out double doubConP);

                // All three parses use the current culture and leave 0 on failure. Take "2.5"
                // where "," is the decimal separator: the plain parse reads "." as a group
                // separator and gives 25. The comma variant gives 2.5, shown as "2,5". No variant
                // formats back to "2.5", so the separator tests below return doubConK, which is
                // 2.5.
                if (doubCon.ToString() == InputString)
                    return Convert.ToDouble(InputString);

                if (doubConK.ToString() == InputString)
                    return Convert.ToDouble(InputString);

                if (doubConP.ToString() == InputString)
                    return Convert.ToDouble(InputString);

                // For inputs with a separator, the first variant that still shows a fractional
                // separator after formatting is returned. Otherwise ("2,0", "007") the variant read
                // with the culture's decimal separator is returned, 0.0 if it could not be read.
                if (isDecimal == true)
                {
                    if (doubCon.ToString().Contains(".") || doubCon.ToString().Contains(","))
                        return doubCon;
                }

                if (isDecimal == true)
                {
                    if (doubConK.ToString().Contains(".") || doubConK.ToString().Contains(","))
                        return doubConK;
                }

                if (isDecimal == true)
                {
                    if (doubConP.ToString().Contains(".") || doubConP.ToString().Contains(","))
                        return doubConP;
                }
                return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "," ? doubConK : doubConP;
            }
        }
    }
}
