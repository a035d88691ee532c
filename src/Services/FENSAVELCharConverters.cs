/*
 * Replaces a fixed set of two-character sequences with single characters and back, and turns a
 * number string written with either '.' or ',' as the decimal separator into a double. Each
 * replacement runs over the whole string in the order listed, so earlier rules decide what later
 * ones still see.
 */
using System;
using System.Text.RegularExpressions;

namespace AlvaVel.Services
{
    public class FENSAVELCharConverters

    {
        public string ConverterToUTF8(string CRequester)
        {

            CRequester = Regex.Replace(CRequester, "Ã„", "Ä");
            CRequester = Regex.Replace(CRequester, "Ã–", "Ö");
            CRequester = Regex.Replace(CRequester, "Ãœ", "Ü");
            CRequester = Regex.Replace(CRequester, "Ã¤", "ä");
            CRequester = Regex.Replace(CRequester, "Ã¶", "ö");
            CRequester = Regex.Replace(CRequester, "Ã¼", "ü");
            CRequester = Regex.Replace(CRequester, "Â§", "§");
            CRequester = Regex.Replace(CRequester, "ÃŸ", "ß");
            // This bare "Ã" rule runs after every two-character rule that starts with "Ã", so it
            // only changes the "Ã" characters left over.
            CRequester = Regex.Replace(CRequester, "Ã", "ß");
            CRequester = Regex.Replace(CRequester, "â", "'");
            return CRequester;
        }


        /// <summary>
        /// None of the patterns here has a special regex meaning, so each Regex.Replace acts as a
        /// plain literal replacement.
        /// </summary>
        public string ConverterFromUTF8(string CRequester)
        {
            CRequester = Regex.Replace(CRequester, "Ä", "Ã„");
            CRequester = Regex.Replace(CRequester, "Ö", "Ã–");
            CRequester = Regex.Replace(CRequester, "Ü", "Ãœ");
            CRequester = Regex.Replace(CRequester, "ä", "Ã¤");
            CRequester = Regex.Replace(CRequester, "ö", "Ã¶");
            CRequester = Regex.Replace(CRequester, "ü", "Ã¼");
            CRequester = Regex.Replace(CRequester, "§", "Â§");
            CRequester = Regex.Replace(CRequester, "ß", "ÃŸ");
            CRequester = Regex.Replace(CRequester, "'", "â");
            return CRequester;
        }
        public double ConvertToDouble(string InputString)
        {
            // An empty string gives 0, while a null string throws at the Length check.
            if (InputString.Length == 0)
            {
                return 0;
            }

            bool containsSeperator = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            {
                containsSeperator = true;
            }

            // The input is parsed three times: as given, with '.' replaced by ',', and with ','
            // replaced by '.', a parse that fails giving 0. The first parse whose ToString
            // reproduces the input wins.
            double.TryParse(InputString, out double doubCon);
            double.TryParse(InputString.Replace(".", ","), out double doubConK);
            double.TryParse(InputString.Replace(",", "."), out double doubConP);
            if (doubCon.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            if (doubConK.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            if (doubConP.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            // Otherwise, a parse whose result still prints a separator is accepted in the same
            // order. If nothing matches ("2,0", "007"), the parse read with the culture's decimal
            // separator is returned.
            if (containsSeperator)
            {
                if (doubCon.ToString().Contains(".") || doubCon.ToString().Contains(","))
                {
                    return doubCon;
                }
            }

            if (containsSeperator)
            {
                if (doubConK.ToString().Contains(".") || doubConK.ToString().Contains(","))
                {
                    return doubConK;
                }
            }
            if (containsSeperator)
            {
                // Take a culture with '.' as the decimal separator and the input "3,5". The first
                // two parses read ',' as a group separator and give 35, and the third gives 3.5.
                // None of them prints as "3,5", and 35 has no separator, so 3.5 is returned here.
                if (doubConP.ToString().Contains(".") || doubConP.ToString().Contains(","))
                {
                    return doubConP;
                }
            }
            return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "," ? doubConK : doubConP;


        }
    }
}
