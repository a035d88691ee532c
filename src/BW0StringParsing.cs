using System;

namespace AlvaVel
{
    public class BW0StringParsing
    {
        /// <summary>
        /// Returns the trimmed text between &lt;SearchText&gt; and &lt;/SearchText&gt;.
        /// Parsing("x&lt;id&gt; 7 &lt;/id&gt;", "id") gives PosFrom 5 and PosTo 8, so the result is
        /// "7". Out-of-range positions, such as a missing tag (PosFrom -1), return "".
        /// </summary>
        public string Parsing(String ParsingText, String SearchText)
        {
            int PosFrom = 0;
            int PosTo = 0; 
            string SearchFrom = "<" + SearchText + ">";
            string SearchTo = "</" + SearchText + ">";
            string RueckString = "";

            PosFrom = ParsingText.IndexOf(SearchFrom);
            PosTo = ParsingText.IndexOf(SearchTo);
            if (PosFrom >= 0) { PosFrom += SearchFrom.Length; }
            try
            {
                RueckString = ParsingText.Substring(PosFrom, PosTo - PosFrom).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                RueckString = "";
            }


            return RueckString;
        }

    }
}
