using System;
using System.Text.RegularExpressions;

using AlvaVel;
namespace AlvaVel
{
    public class BW3CharConverters
    {
        /// <summary>
        /// Repairs UTF-8 bytes that were read as single-byte text. Replacements run in this order
        /// on purpose: the two-character sequences must match before the lone "Ã" rule below, which
        /// would otherwise consume their first character.
        /// </summary>
        public string ConverterToUTF8(string CRequester)
        {
            CRequester = Regex.Replace(CRequester, "Ã„", "Ä");
            CRequester = Regex.Replace(CRequester, "Ã–", "Ö");
            CRequester= Regex.Replace(CRequester, "Ãœ", "Ü");
            CRequester= Regex.Replace(CRequester, "Ã¤", "ä");
            CRequester= Regex.Replace(CRequester, "Ã¶", "ö");
            CRequester= Regex.Replace(CRequester, "Ã¼", "ü");
            CRequester= Regex.Replace(CRequester, "Â§", "§");
            CRequester= Regex.Replace(CRequester, "ÃŸ", "ß");
            CRequester= Regex.Replace(CRequester, "Ã", "ß");
            // Any lone "â" left over becomes an apostrophe, so a genuine "â" in the input is lost.
            CRequester= Regex.Replace(CRequester, "â", "'");

            return CRequester;
        }
        /// <summary>
        /// The inverse mapping, except that the lone "Ã" rule has no counterpart, so round-tripping
        /// can change text.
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
        /// <summary>
        /// Empty input returns 0, and null throws. Parsing uses the current culture, so it tries
        /// the string as given, then with dots as commas, then with commas as dots. A candidate
        /// that cannot be parsed counts as 0, so unparsable text returns 0.
        /// </summary>
        public double ConvertToDouble(string InputString)
        {
            if (InputString.Length == 0) { return 0; }
            double doubCon;
            bool CommaOrDot = false;
            if (InputString.Contains(".")||InputString.Contains(","))
            { CommaOrDot = true; }
            double.TryParse(InputString, out doubCon);
            double.TryParse(InputString.Replace(".",","), out double doubConK);
            double.TryParse(InputString.Replace(",", "."), out double doubConP);
            // The first candidate whose printed form equals the input wins. For example, "1,5"
            // under a comma culture returns 1.5.
            if (doubCon.ToString() == InputString) { return Convert.ToDouble(InputString); }
            if (doubConK.ToString() == InputString) { return Convert.ToDouble(InputString); }
            if (doubConP.ToString() == InputString) { return Convert.ToDouble(InputString); }
            if (CommaOrDot) 
            { 
                if(doubCon.ToString().Contains(".")||doubCon.ToString().Contains(",")) { return doubCon; }
            }
            if (CommaOrDot)
            {
                if (doubConK.ToString().Contains(".") || doubConK.ToString().Contains(",")) { return doubConK; }
            }
            if (CommaOrDot)
            {
                if (doubConP.ToString().Contains(".") || doubConP.ToString().Contains(",")) { return doubConP; }
            }
            // Reached when no candidate round-trips and none prints with a separator, such as "2,0"
            // or "007": the candidate read with the culture's decimal separator is returned.
            return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "," ? doubConK : doubConP;

        }
    }
}
