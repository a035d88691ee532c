/*
 * Holds unrelated helpers that share no state: fixed text substitutions in each direction for
 * umlauts, ß, § and the apostrophe, a parser for decimal strings written with either . or , as
 * separator, and an image download decoded into an Android Bitmap.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using System.Threading.Tasks;

namespace AlvaVel
{
    public class BW0CharConverters
    {
        private Bitmap myBitmap;
        //Convert ANSI Character To UTF-8
        public string ConverterToUTF8(string CRequester)
        {
            // Each Regex.Replace works on the result of the step before, and none of these
            // patterns holds a regex metacharacter, so each one matches literally.
            CRequester = Regex.Replace(CRequester, "Ã„", "Ä");
            CRequester = Regex.Replace(CRequester, "Ã–", "Ö");
            CRequester = Regex.Replace(CRequester, "Ãœ", "Ü");
            CRequester = Regex.Replace(CRequester, "Ã¤", "ä");
            CRequester = Regex.Replace(CRequester, "Ã¶", "ö");
            CRequester = Regex.Replace(CRequester, "Ã¼", "ü");
            CRequester = Regex.Replace(CRequester, "Â§", "§");
            CRequester = Regex.Replace(CRequester, "ÃŸ", "ß");
            // This catch-all for a lone Ã must run after every pair above that starts with Ã. If
            // it ran earlier, it would turn the first character of those pairs into ß and leave
            // their second character behind.
            CRequester = Regex.Replace(CRequester, "Ã", "ß");
            CRequester = Regex.Replace(CRequester, "â", "'");
            return CRequester;
        }

        public string ConverterFromUTF8(string CRequester)
        {
            // The reverse mapping runs in order. No replacement text here holds a character that a
            // later line searches for, so no pair is rewritten twice.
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
        /// Empty or non-numeric input returns 0. Parsing uses the device culture, so on de-DE
        /// "1.5" first parses as 15. The comma variant gives 1.5, and because "1,5" keeps a
        /// separator, 1.5 is returned. "2.0" or "007" print without a separator, so the variant
        /// read with the culture's decimal separator is returned.
        /// </summary>
        public double ConvertToDouble(string InputString)
        {
            if (InputString.Length == 0)
            {
                return 0;
            }
            Boolean FlagKommaForce = false;
            // Records whether the text itself has a separator. Only then may a candidate that
            // prints with a fractional part be preferred below.
            if (InputString.Contains(".") || InputString.Contains(",")) { FlagKommaForce = true; }

            // A failed TryParse leaves its value at 0, so all three candidates exist even for text
            // such as "abc", which falls through to the last line and returns 0.
            double.TryParse(InputString, out double doubCon);
            double.TryParse(InputString.Replace(".", ","), out double doubConK);
            double.TryParse(InputString.Replace(",", "."), out double doubConP);
            if (doubCon.ToString() == InputString) { return Convert.ToDouble(InputString); }
            if (doubConK.ToString() == InputString) { return Convert.ToDouble(InputString);}
            if (doubConP.ToString() == InputString) { return Convert.ToDouble(InputString);}
            // On en-US, "1,5" reads as 15 in both doubCon and doubConK. Only doubConP prints "1.5"
            // with a separator, so the third of these checks returns 1.5.
            if (FlagKommaForce) { if (doubCon.ToString().Contains(".") || doubCon.ToString().Contains(",")) { return doubCon; } }
            if (FlagKommaForce) { if (doubConK.ToString().Contains(".") || doubConK.ToString().Contains(",")) { return doubConK; } }
            if (FlagKommaForce) { if (doubConP.ToString().Contains(".") || doubConP.ToString().Contains(",")) { return doubConP; } }
            return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "," ? doubConK : doubConP;
        }

        /// <summary>
        /// Nothing is awaited, so the download runs on the caller's thread and finishes before the
        /// task is returned. Any exception, or an empty body, gives null.
        /// </summary>
        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
		{

			Bitmap imageBitmap = null;
			try
			{
				
				using (var webClient = new WebClient())
				{
					var imageBytes = webClient.DownloadData(ToastPictureURL);
					if (imageBytes != null && imageBytes.Length > 0)
					{
						imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
					}
				}
			}
			catch
			{
			}
			return imageBitmap;
		}
    }
}
