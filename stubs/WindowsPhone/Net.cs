// Stand-in for the Windows Phone 7.1 SDK's WebClient (Silverlight's System.Net), over HttpClient: as
// on the phone, every event arrives on the UI thread through the dispatcher, and the client stays
// busy until its completion has been raised there.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace System.Net
{
    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);
    public delegate void DownloadStringCompletedEventHandler(object sender, DownloadStringCompletedEventArgs e);
    public delegate void UploadProgressChangedEventHandler(object sender, UploadProgressChangedEventArgs e);
    public delegate void UploadStringCompletedEventHandler(object sender, UploadStringCompletedEventArgs e);

    public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DownloadProgressChangedEventArgs(int percentage, object userState, long received, long total) : base(percentage, userState)
        {
            BytesReceived = received; TotalBytesToReceive = total;
        }
        public long BytesReceived { get; }
        public long TotalBytesToReceive { get; }
    }

    public class UploadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal UploadProgressChangedEventArgs(int percentage, object userState, long sent) : base(percentage, userState) { BytesSent = sent; }
        public long BytesSent { get; }
    }

    public class DownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DownloadStringCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { Result = result; }
        /// <summary>
        /// Result here simply returns null after an error or a cancellation; the library's getter
        /// throws instead, InvalidOperationException when Cancelled and TargetInvocationException
        /// wrapping Error otherwise.
        /// </summary>
        public string Result { get; }
    }

    public class UploadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal UploadStringCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { Result = result; }
        /// <summary>
        /// As with downloads, this Result never throws, where the library's getter throws once
        /// Cancelled or Error is set.
        /// </summary>
        public string Result { get; }
    }

    public class WebClient
    {
        static readonly HttpClient http = new HttpClient();
        readonly Dispatcher dispatcher = Dispatcher.Current;
        CancellationTokenSource cancel;

        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public bool IsBusy => cancel != null;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event DownloadStringCompletedEventHandler DownloadStringCompleted;
        public event UploadProgressChangedEventHandler UploadProgressChanged;
        public event UploadStringCompletedEventHandler UploadStringCompleted;

        public void DownloadStringAsync(Uri address) => DownloadStringAsync(address, null);

        public void DownloadStringAsync(Uri address, object userToken) => Start(address, HttpMethod.Get, null, userToken);

        /// <summary>
        /// Data is always encoded as UTF-8 and the reply is always decoded as UTF-8; this WebClient
        /// has no Encoding property, which the library's uses for both.
        /// </summary>
        public void UploadStringAsync(Uri address, string method, string data, object userToken) =>
            Start(address, new HttpMethod(method), Encoding.UTF8.GetBytes(data), userToken);

        public void CancelAsync() => cancel?.Cancel();

        void Start(Uri address, HttpMethod method, byte[] data, object userToken)
        {
            if (IsBusy)
                throw new NotSupportedException("WebClient does not support concurrent I/O operations.");
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            var request = new HttpRequestMessage(method, address);
            foreach (string name in Headers.AllKeys)
                request.Headers.TryAddWithoutValidation(name, Headers[name]);
            // An upload reports the lower half, 0..50, while it sends.
            if (data != null)
                request.Content = new Payload(data, sent =>
                    Post(() => UploadProgressChanged?.Invoke(this, new UploadProgressChangedEventArgs((int)(sent * 50 / data.Length), userToken, sent))));
            dispatcher.Count(1);
            Task.Run(async () =>
            {
                string result = null;
                Exception error = null;
                try
                {
                    using HttpResponseMessage response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                    // A plain WebException is thrown here, so its Response is null; the library's
                    // WebException for an HTTP error carries the server's response.
                    if (!response.IsSuccessStatusCode)
                        throw new WebException("The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase + ".");
                    long total = response.Content.Headers.ContentLength ?? -1;
                    using Stream stream = await response.Content.ReadAsStreamAsync(token);
                    var body = new MemoryStream();
                    var buffer = new byte[65536];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, token)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        long received = body.Length;
                        int percentage = total > 0 ? (int)(received * 100 / total) : 0;
                        if (data == null)
                            Post(() => DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(percentage, userToken, received, total)));
                    }
                    result = Encoding.UTF8.GetString(body.ToArray());
                }
                catch (Exception e)
                {
                    error = e;
                }
                bool cancelled = token.IsCancellationRequested;
                Post(() =>
                {
                    cancel = null;
                    if (data == null)
                        DownloadStringCompleted?.Invoke(this, new DownloadStringCompletedEventArgs(result, cancelled ? null : error, cancelled, userToken));
                    else
                        UploadStringCompleted?.Invoke(this, new UploadStringCompletedEventArgs(result, cancelled ? null : error, cancelled, userToken));
                });
                dispatcher.Count(-1);
            });
        }

        void Post(Action raise) => dispatcher.BeginInvoke(raise);

        sealed class Payload : HttpContent
        {
            readonly byte[] data;
            readonly Action<long> sent;

            internal Payload(byte[] data, Action<long> sent) { this.data = data; this.sent = sent; }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                for (int offset = 0; offset < data.Length; offset += 16384)
                {
                    int count = Math.Min(16384, data.Length - offset);
                    await stream.WriteAsync(data, offset, count);
                    sent(offset + count);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = data.Length;
                return true;
            }
        }
    }
}
