/*
 * Swaps a set of two-character sequences with the German letters Ä, Ö, Ü, ä, ö, ü, ß and with § in
 * both directions, and parses number text that may use either dot or comma as its decimal
 * separator. Each conversion runs Regex.Replace calls one after another on the whole string, so
 * later steps see the output of earlier ones and their order matters.
 */
using System;
using System.Text.RegularExpressions;

namespace AlvaVel.Helpers
{
    public class CharConverters
    {

        //Sonderzeichen in RequesterStrings auflösen
        //Test mit Ä,Ö,Ü,ä,ö,ü,ß

        public string ConverterToUTF8(string CRequester)
        {

            // These patterns hold no regex metacharacters, so each call acts as a plain replace of
            // every occurrence; a null input throws ArgumentNullException.
            CRequester = Regex.Replace(CRequester, "Ã„", "Ä");
            CRequester = Regex.Replace(CRequester, "Ã–", "Ö");
            CRequester = Regex.Replace(CRequester, "Ãœ", "Ü");

            CRequester = Regex.Replace(CRequester, "Ã¤", "ä");
            CRequester = Regex.Replace(CRequester, "Ã¶", "ö");
            CRequester = Regex.Replace(CRequester, "Ã¼", "ü");
            CRequester = Regex.Replace(CRequester, "Â§", "§");

            CRequester = Regex.Replace(CRequester, "ÃŸ", "ß");
            // Must stay after every two-character "Ã" pattern: it turns any leftover "Ã" into ß,
            // so running it first would turn "Ã„" into "ß„" instead of Ä.
            CRequester = Regex.Replace(CRequester, "Ã", "ß");
            CRequester = Regex.Replace(CRequester, "â", "'");
            return CRequester;
        }

        public string ConverterFromUTF8(string CRequester)
        {
            // Feeding this output to ConverterToUTF8 gives the letters back, but a text that
            // already held a lone "Ã" or "â" comes back as ß or an apostrophe.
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


        /// <summary>
        /// Tries the text as is, with dots turned to commas, and with commas turned to dots. It
        /// first prefers a parse whose ToString gives back the input unchanged. Empty input, or
        /// text that none of the tries can read, gives 0. A number that prints without its
        /// separator or zeros ("2,0", "007") gives the try read with the culture's decimal separator.
        /// </summary>
        public double ConvertToDouble (string InputString)
        {
            if (InputString.Length == 0) { return 0; }
            Boolean CommaOrDot = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            {
                CommaOrDot = true;
            }
            else
            {
                CommaOrDot = false;
            }
                // A failed TryParse leaves 0, so a try that cannot read the text still takes part
                // in the checks below with the value 0.
                double.TryParse (InputString, out double doubCon);
            double.TryParse(InputString.Replace(".", ","), out double doubConK);
            double.TryParse(InputString.Replace(",", "."), out double doubConP);
            // Round-trip check: in a comma culture "2,5" reads as 2.5 and prints "2,5", so it is
            // returned here.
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
            if (CommaOrDot == true)
            {
                if (doubCon.ToString().Contains(".") || doubCon.ToString().Contains(","))
                {
                    return doubCon;
                }
            }

            if (CommaOrDot == true)
            {
                if (doubConK.ToString().Contains(".") || doubConK.ToString().Contains(","))
                {
                    return doubConK;
                }
            }
            if (CommaOrDot == true)
            {
                if (doubConP.ToString().Contains(".") || doubConP.ToString().Contains(","))
                {
                    return doubConP;
                }
            }
            // In a comma culture "2,0" reads as 2 by the comma try, and the dot try "2.0" prints
            // no separator whether it reads or fails, so 2 is returned.
            return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "," ? doubConK : doubConP;
        }
    }
}
