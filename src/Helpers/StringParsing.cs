using System;

namespace AlvaVel.Helpers
{
    //!!! Our new stringparser !!!-->
    public class StringParsing
    {
        /// <summary>
        /// Returns the trimmed text between &lt;SearchText&gt; and &lt;/SearchText&gt;. A missing
        /// or misordered tag gives an out-of-range Substring, caught below, so the result is "".
        /// </summary>
        public string Parsing(string ParsingText, string SearchText)
        {
            int TakeStart = 0;
            int TakeEnd = 0;
            string SearchForStart = "<" + SearchText + ">";
            string SearchForEnd = "</" + SearchText + ">";
            string ResultString = "";
            //Wir wollen was im <suche> Bereich haben
            TakeStart = ParsingText.IndexOf(SearchForStart);
            TakeEnd = ParsingText.IndexOf(SearchForEnd);
            if (TakeStart >= 0) { TakeStart += SearchForStart.Length; }
            try
            {
                ResultString = ParsingText.Substring(TakeStart, TakeEnd - TakeStart).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //irgend was stimmt hier mit dem Range nicht ....
                ResultString = "";
            }


            return ResultString;
        }
    }
}
