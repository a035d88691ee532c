/*
 * Strips content-plugin placeholders such as like buttons, ad slots, comment switches, sliders,
 * form and module loaders from article text, and swaps poll tags for a link to the article. Both
 * public methods feed the text through the private JoomlaRemoveDefault; the voice variant first
 * removes every HTML tag.
 */
using AlvaVel.Common;
using System;
using System.Text.RegularExpressions;

namespace AlvaVel.Helpers
{
    public class Joomla
    {
        public string RemoveJoomlaExtensions (string JoomlaString)
        {
            Joomla _joomla = new Joomla();

            JoomlaString = _joomla.JoomlaRemoveDefault(JoomlaString);

            return JoomlaString;
        }

        public string RemoveJoomlaExtensionsVoice(string JoomlaStringVoice)
        {
            // The lazy pattern removes each tag up to its first '>'; '.' does not match a newline,
            // so a tag split across lines stays.
            JoomlaStringVoice = Regex.Replace(JoomlaStringVoice, "<.*?>", String.Empty);

            Joomla _joomla = new Joomla();

            JoomlaStringVoice = _joomla.JoomlaRemoveDefault(JoomlaStringVoice);


            return JoomlaStringVoice;
        }
        /// <summary>
        /// Braces that do not form a regex quantifier are literal, so fixed placeholders are
        /// removed as written; the slider pattern removes from "smartslider3" through the next ']',
        /// leaving anything before that word.
        /// </summary>
        private string JoomlaRemoveDefault (string JoomlaRemDef)
        {
            //Remove like Buttom
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{ampz:Artikel-Likebutton}", String.Empty);

            //Remove Googele Ads 
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{googleads center}", String.Empty);
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{googleads left}", String.Empty);
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{googleads right}", String.Empty);

            //Remove Youtube
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{Play}", String.Empty);

            //Remove Komento
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{KomentoLock}", String.Empty);
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{KomentoDisable}", String.Empty);

            //Remove Slider
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "smartslider3[^\\]]*]", String.Empty);

            //Remove loadformmaker
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{loadformmaker [^}]*}", String.Empty);

            //Remove loadmoduleid
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{loadmoduleid [^}]*}", String.Empty);

            //Remove Polls
            JoomlaRemDef = Regex.Replace(JoomlaRemDef, "{advpoll id=[^}]*}", "<b><a href='" + VariablenPublic.ArtLink + "' rel='nofollow'><span style='font - size: x - small; '>Dieser Artikel beinhaltet eine Abstimmung. Um diese durchführen zu können oder deren Ergebnisse zu sehen, bitte hier klicken.</span></a></b>");

            // A poll tag comes back as an HTML link to VariablenPublic.ArtLink read at call time,
            // so voice text gets that markup after its tags were stripped.
            return JoomlaRemDef;
        }



    }
}
