// Kept by hand as in a Xamarin project: one constant for each resource the code names.
[assembly: global::Android.Runtime.ResourceDesignerAttribute("AlvaVel.Resource", IsApplication = true)]

namespace AlvaVel
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int RSSTitle = 0x7f010000;
        }

        public partial class Drawable
        {
            public const int Download = 0x7f020000;
            public const int DownloadO = 0x7f020001;
            public const int No_Img_Avatar = 0x7f020002;
            public const int Update = 0x7f020003;
            public const int eu_logo = 0x7f020004;
            public const int icon = 0x7f020005;
            public const int iconRTM = 0x7f020006;
            public const int traffic_light_green200px = 0x7f020007;
            public const int traffic_light_red200px = 0x7f020008;
            public const int traffic_light_yellow200px = 0x7f020009;
        }

        public partial class Id
        {
            public const int ArtAuthor = 0x7f030000;
            public const int ArtContent = 0x7f030001;
            public const int ArtHeader = 0x7f030002;
            public const int ArtPicture = 0x7f030003;
            public const int RSSWTitle3 = 0x7f030004;
            public const int RSSWgridview = 0x7f030005;
            public const int RSSWimageView1 = 0x7f030006;
            public const int RSSWprogressBar1 = 0x7f030007;
            public const int RSSWtitle = 0x7f030008;
            public const int SMSPartner = 0x7f030009;
            public const int SMSSend = 0x7f03000a;
            public const int SMSText = 0x7f03000b;
            public const int adView = 0x7f03000c;
            public const int btnSMS = 0x7f03000d;
            public const int fragment_content = 0x7f03000e;
            public const int grid_single_image = 0x7f03000f;
            public const int imageButton = 0x7f030010;
            public const int imageViewRTM = 0x7f030011;
            public const int navRSSView = 0x7f030012;
            public const int navStartPage = 0x7f030013;
            public const int navTestPage = 0x7f030014;
            public const int rssadView = 0x7f030015;
            public const int swipeContainer = 0x7f030016;
            public const int textView2 = 0x7f030017;
            public const int textmarquee = 0x7f030018;
            public const int webView = 0x7f030019;
            public const int web_page = 0x7f03001a;
        }

        public partial class Layout
        {
            public const int HTMLContentView = 0x7f040000;
            public const int RSSWGridItem = 0x7f040001;
            public const int RSSWebView = 0x7f040002;
            public const int SendSMS = 0x7f040003;
            public const int Test_Layout = 0x7f040004;
            public const int activity_main = 0x7f040005;
            public const int eilmeldung_webpage_1 = 0x7f040006;
            public const int fragment_startpage = 0x7f040007;
        }

        public partial class String
        {
            public const int app_name = 0x7f050000;
        }

        public partial class Style
        {
            public const int Theme_MyTheme = 0x7f060000;
        }
    }
}
