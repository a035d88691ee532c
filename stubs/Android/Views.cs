// Stand-in for the Android host: Android.Views, Android.Widget, Android.Webkit, Android.Text and Android.Graphics.
// Views are built from the app's layout XML; nothing is drawn, the device program prints them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0 }

    public enum ScrollbarStyles { InsideOverlay = 0, OutsideOverlay = 33554432 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Selected { get; set; }
        public bool Enabled { get; set; } = true;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool Post(Action action) { Looper.MainLooper.Post(action); return true; }
        public T FindViewById<T>(int id) where T : View => Find(id) as T;
        internal virtual View Find(int id) => Id == id ? this : null;
        /// <summary>What the phone shows of this view: text, image, address or item count.</summary>
        public virtual string Shows => "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public IReadOnlyList<View> ChildViews => Children;
        public void AddView(View child) => Children.Add(child);
        public void RemoveView(View view) => Children.Remove(view);
        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Margins are dropped in this stub, unlike Android, which stores them in the params
            /// for layout.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Phone.ResourceXml("layout/" + Phone.ResourceName(resource) + ".xml").Root);
            if (attachToRoot) root.AddView(view);
            // Returns the inflated view even when it was attached, unlike Android's inflate, which
            // returns root in that case.
            return view;
        }

        // The element name gives the type (Android.Widget.X, or a qualified Java name matched by its .NET name).
        View Build(XElement e)
        {
            var name = e.Name.LocalName.Replace("com.google.", "");
            var type = typeof(View).Assembly.GetTypes().First(t => typeof(View).IsAssignableFrom(t) &&
                new[] { name, "Android.Widget." + name, "Android.Webkit." + name, "Android.Views." + name }
                    .Any(n => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase)));
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(A + "id");
            if (id != null) view.Id = Phone.ResourceId("id", id.Substring(id.IndexOf('/') + 1));
            view.Visibility = Enum.Parse<ViewStates>((string)e.Attribute(A + "visibility") ?? "visible", true);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(e, "layout_width"), Size(e, "layout_height"));
            if (view is Android.Widget.TextView text) text.Text = (string)e.Attribute(A + "text") ?? "";
            var src = (string)e.Attribute(A + "src");
            if (view is Android.Widget.ImageView image && src != null) image.SetImageResource(Phone.ResourceId("drawable", src.Substring(src.IndexOf('/') + 1)));
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        static int Size(XElement e, string name)
        {
            var value = (string)e.Attribute(A + name) ?? "wrap_content";
            // Only the leading digits are kept, so "16dp" gives 16 with no density scaling, unlike
            // Android, which converts the unit to pixels.
            return value == "match_parent" || value == "fill_parent" ? -1 : value == "wrap_content" ? -2 : int.Parse(new string(value.TakeWhile(char.IsDigit).ToArray()));
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// Context and duration are ignored, and Show only records the text instead of displaying
        /// it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Phone.Record("TOAST", text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        /// <summary>
        /// The getter wraps the plain text, so any spans are lost, unlike Android, which returns
        /// the styled text.
        /// </summary>
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Color TextColor { get; private set; }
        public void SetTextColor(Color color) => TextColor = color;
        public override string Shows => Text;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class ImageView : View
    {
        int resource;
        Bitmap bitmap;
        public ImageView(Context context) : base(context) { }
        public void SetImageResource(int resId) { resource = resId; bitmap = null; }
        public void SetImageBitmap(Bitmap bm) { bitmap = bm; resource = 0; }
        public override string Shows => bitmap != null ? "picture " + bitmap.Bytes.Length + " bytes" : resource != 0 ? "@drawable/" + Phone.ResourceName(resource) : "";
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    public class ProgressBar : View { public ProgressBar(Context context) : base(context) { } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { } }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : IListAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly List<string> items;
        internal ArrayAdapter(Context context, List<string> items) { this.context = context; this.items = items; }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
        {
            var name = Phone.ResourceName(textArrayResId);
            var array = Phone.Values().SelectMany(v => v.Root.Elements("string-array")).First(a => (string)a.Attribute("name") == name);
            return new ArrayAdapter(context, array.Elements("item").Select(i => i.Value).ToList());
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which uses this layout for the drop-down
        /// rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(items[position]);
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Builds a new TextView on each call and ignores convertView and the item layout given to
        /// CreateFromResource, where Android inflates that layout and reuses convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = items[position] };
    }

    public class ArrayAdapter<T> : ArrayAdapter { ArrayAdapter() : base(null, null) { } }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        internal void OnItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, position, position));
        internal void OnItemSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));

        public class ItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// Only the position is kept, unlike Android's event arguments, which also carry the
            /// parent, the row view and the id.
            /// </summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Position = position; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Position = position; }
            public int Position { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }
        /// <summary>
        /// Nothing in this stub raises Scroll, and its arguments keep no values, unlike Android,
        /// which raises it as the list scrolls.
        /// </summary>
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        internal void OnScrollState(ScrollState state) => ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount) { }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { ScrollState = scrollState; }
            public ScrollState ScrollState { get; }
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
        public override string Shows => (Adapter?.Count ?? 0) + " items";
    }

    public class Spinner : AdapterView
    {
        ISpinnerAdapter adapter;
        public Spinner(Context context) : base(context) { }
        public int SelectedItemPosition { get; private set; }

        // As on Android, a new adapter selects its first item once the spinner is laid out.
        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; if (value?.Count > 0) Post(() => Select(0)); }
        }

        internal void Select(int position)
        {
            SelectedItemPosition = position;
            OnItemSelected(position);
        }

        public override string Shows => adapter?.Count > 0 ? ((TextView)adapter.GetView(SelectedItemPosition, null, this)).Text + " (" + adapter.Count + " items)" : "";
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object { }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebView : View
    {
        string shown;
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>
        /// The client is ignored, so no page callbacks run in this stub.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }

        public void LoadUrl(string url)
        {
            shown = url;
            AndroidStandIn.Phone.Record("WEB", url);
        }

        /// <summary>
        /// The base URL, MIME type, encoding and history URL are ignored, and only the data is
        /// recorded.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            shown = "data: " + data;
            AndroidStandIn.Phone.Record("WEB", shown);
        }

        public override string Shows => shown;
    }
}

namespace Android.Text
{
    public enum FromHtmlOptions { ModeLegacy = 0 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text) { this.text = text; }
        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>
        /// Returns the source unchanged with its tags, unlike Android, which parses the HTML into
        /// styled text without the tags.
        /// </summary>
        public static ISpanned FromHtml(string source) => new SpannedString(source);
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new SpannedString(source);
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(int argb) { this.argb = argb; }
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
    }

    /// <summary>Holds the image bytes; nothing is decoded or drawn.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal readonly byte[] Bytes;
        internal Bitmap(byte[] bytes) { Bytes = bytes; }

        /// <summary>
        /// Format and quality are ignored and the stored bytes are written as they came, where
        /// Android re-encodes the image in the given format.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Bytes, 0, Bytes.Length);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        // PNG, JPEG and GIF start with these bytes; anything else is not an image and decodes to null.
        static readonly byte[][] Signatures = { new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0xFF, 0xD8, 0xFF }, new byte[] { 0x47, 0x49, 0x46 } };

        /// <summary>
        /// Skip and Take silently clamp an out-of-range offset or length, where Android throws
        /// ArrayIndexOutOfBoundsException.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = data.Skip(offset).Take(length).ToArray();
            return Signatures.Any(s => bytes.Take(s.Length).SequenceEqual(s)) ? new Bitmap(bytes) : null;
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return DecodeByteArray(ms.ToArray(), 0, (int)ms.Length);
        }
    }
}
