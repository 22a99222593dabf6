// Stand-in for the Java classes the app calls through Mono.Android: URL and the streams do real HTTP and
// file I/O; certificates are X.509 read by .NET.
using System;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class InputStream : Java.Lang.Object
    {
        protected Stream Stream;

        public int Read(byte[] buffer)
        {
            var count = Stream.Read(buffer, 0, buffer.Length);
            return count == 0 ? -1 : count;
        }

        public void Close() => Stream.Dispose();
    }

    public class BufferedInputStream : InputStream
    {
        public BufferedInputStream(Stream input) : this(input, 8192) { }

        public BufferedInputStream(Stream input, int size)
        {
            if (size <= 0)
                throw new ArgumentException("Buffer size <= 0");
            Stream = new BufferedStream(input, size);
        }
    }

    public class OutputStream : Java.Lang.Object
    {
        protected Stream Stream;

        public void Write(byte[] buffer, int offset, int count) => Stream.Write(buffer, offset, count);
        public void Flush() => Stream.Flush();
        public void Close() => Stream.Dispose();
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string name) => Stream = File.Create(name);
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        internal static readonly HttpClient Http = new HttpClient();
        readonly Uri uri;

        public URL(string spec) => uri = new Uri(spec);

        public URLConnection OpenConnection() => new URLConnection(uri);

        /// <summary>
        /// A failing status throws HttpRequestException here, where Java's URL throws an
        /// IOException.
        /// </summary>
        public Stream OpenStream() => Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult().EnsureSuccessStatusCode().Content.ReadAsStream();
    }

    public class URLConnection : Java.Lang.Object
    {
        readonly Uri uri;
        HttpResponseMessage response;

        internal URLConnection(Uri uri) => this.uri = uri;

        /// <summary>
        /// Before Connect this gives -1, while Java's getContentLength connects first.
        /// </summary>
        public int ContentLength => (int)(response?.Content.Headers.ContentLength ?? -1);

        public void Connect()
        {
            response = URL.Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            response.Content.Dispose();
        }
    }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        internal System.Security.Cryptography.X509Certificates.X509Certificate2 X509;

        public byte[] GetEncoded() => X509.RawData;
    }

    public class CertificateFactory : Java.Lang.Object
    {
        /// <summary>
        /// The type is ignored here; Java throws CertificateException for a type it does not
        /// support.
        /// </summary>
        public static CertificateFactory GetInstance(string type) => new CertificateFactory();

        public Certificate GenerateCertificate(Stream inStream)
        {
            var bytes = new MemoryStream();
            inStream.CopyTo(bytes);
            return new Certificate { X509 = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(bytes.ToArray()) };
        }
    }
}
