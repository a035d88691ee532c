// Stand-in for the Android host: the Java types the app's code names (Java.Lang, Java.Net).
using System;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        readonly string spec;
        public URL(string spec) { this.spec = spec; }
        public URLConnection OpenConnection() => new URLConnection(spec);
    }

    public class URLConnection : Java.Lang.Object
    {
        readonly string spec;
        internal URLConnection(string spec) { this.spec = spec; }
        /// <summary>
        /// Each read starts a new blocking GET, where Java returns the connection's one stream.
        /// </summary>
        public Stream InputStream => new MemoryStream(new HttpClient().GetByteArrayAsync(spec).Result);
    }
}

