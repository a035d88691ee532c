/*
 * Plain data holder for one feed entry, with title, links, publication date, author, category,
 * description and content; it has no behavior.
 */
using System;

namespace AlvaVel.Helpers
{
    public class FeedItem
    {
        public FeedItem() { }

        public string Title { get; set; }
        public string Link { get; set; }
        public string PictureLink { get; set; }
        public DateTime PubDate { get; set; }

        public string Creator { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
    }
}
