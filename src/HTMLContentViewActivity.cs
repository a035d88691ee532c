/*
 * Fills the article screen from the shared article values in VariablenPublic: header and author as
 * text, the HTML content in a web view, then, after an asynchronous download, the picture or a
 * fallback avatar. The intent is not read, so the values must be set before this activity starts.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AlvaVel.Common;

namespace AlvaVel
{
    /// <summary>
    /// Shows the article that the news reader put into VariablenPublic: header, author, picture and
    /// content.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false)]
    public class HTMLContentViewActivity : Activity
    {
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.HTMLContentView);

            FindViewById<TextView>(Resource.Id.ArtHeader).Text = VariablenPublic.ArtHeader;
            FindViewById<TextView>(Resource.Id.ArtAuthor).Text = VariablenPublic.ArtAuthor;
            // The content is loaded as an HTML string with no base URL, so relative links and
            // image paths in it have nothing to resolve against.
            FindViewById<WebView>(Resource.Id.ArtContent).LoadDataWithBaseURL(null, VariablenPublic.HttpContent, "text/html", "utf-8", null);

            // Without a picture the built-in avatar is shown.
            Bitmap ArtPicture = await new BW0CharConverters().GetPicandConvert(VariablenPublic.ArtImageURL);
            ImageView PictureView = FindViewById<ImageView>(Resource.Id.ArtPicture);
            if (ArtPicture != null)
            {
                PictureView.SetImageBitmap(ArtPicture);
            }
            else
            {
                PictureView.SetImageResource(Resource.Drawable.No_Img_Avatar);
            }
        }
    }
}
