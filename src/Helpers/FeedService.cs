/*
 * Downloads an RSS document synchronously as UTF-8 and maps each item element to a FeedItem,
 * reading plain RSS elements plus the Dublin Core creator and the content module's encoded body.
 * Every exception is swallowed, so a feed that fails midway returns the items parsed before the
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// Reads an RSS 2.0 feed. The download blocks the caller.
    /// </summary>
    public static class FeedService
    {
        static readonly XNamespace dc = "http://purl.org/dc/elements/1.1/";
        static readonly XNamespace content = "http://purl.org/rss/1.0/modules/content/";

        /// <summary>
        /// Returns the feed's items; the picture is the enclosure, else the first img in the
        /// content. A feed that can't be had or read gives an empty list.
        /// </summary>
        public static List<FeedItem> GetFeedItems(string url)
        {
            List<FeedItem> FeedItems = new List<FeedItem>();
            try
            {
                string FeedXML;
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    FeedXML = webClient.DownloadString(url);
                }
                foreach (var item in XDocument.Parse(FeedXML).Descendants("item"))
                {
                    string Content = (string)item.Element(content + "encoded") ?? "";
                    string Description = (string)item.Element("description") ?? "";
                    // Content is searched before the description, so an img in content:encoded
                    // wins; for example <img class="x" src='a.jpg'> gives a.jpg.
                    Match FirstImg = Regex.Match(Content + Description, "<img[^>]+src=[\"']([^\"']+)[\"']");
                    // A missing or unparsable pubDate leaves PubDate at DateTime.MinValue, because
                    // the result of TryParse is not checked.
                    DateTime.TryParse((string)item.Element("pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime PubDate);
                    // The enclosure url beats the first img; Title, Description and Content fall
                    // back to empty strings, but Link, Creator, Category and PictureLink may stay
                    // null.
                    FeedItems.Add(new FeedItem
                    {
                        Title = (string)item.Element("title") ?? "",
                        Link = (string)item.Element("link"),
                        PubDate = PubDate,
                        Creator = (string)item.Element(dc + "creator"),
                        Category = (string)item.Element("category"),
                        Description = Description,
                        Content = Content,
                        PictureLink = (string)item.Element("enclosure")?.Attribute("url") ?? (FirstImg.Success ? FirstImg.Groups[1].Value : null)
                    });
                }
            }
            catch
            {
                //ignore
            }
            return FeedItems;
        }
    }
}
