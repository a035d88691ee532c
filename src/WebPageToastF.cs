namespace AlvaVel
{
    /// <summary>
    /// Fragment for the web page of an article; the news reader keeps one per opened article.
    /// </summary>
    public class WebPageToastF : AndroidX.Fragment.App.Fragment
    {
    }
}
