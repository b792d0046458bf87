// Stand-in helper (no Android counterpart): counts the app's HTTP requests in flight (long-lived SignalR connect/poll requests aside) for Host.WaitIdle,
// and ends the long-lived responses still being read when the network goes down, as a phone's connections end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Stub
{
    static class HttpWatch
    {
        static int active;
        public static int Active => Volatile.Read(ref active);
        static readonly HashSet<HttpRequestMessage> counted = new HashSet<HttpRequestMessage>();

        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
        {
            if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), n => n.StartsWith("System.Net.Http.HttpRequestOut"));
        }));

        static void OnEvent(KeyValuePair<string, object> e)
        {
            var req = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as HttpRequestMessage;
            if (req == null) return;
            var path = req.RequestUri?.AbsolutePath ?? "";
            var longLived = path.EndsWith("/connect") || path.EndsWith("/poll") || path.EndsWith("/reconnect");
            if (longLived && e.Key.EndsWith(".Stop") && e.Value.GetType().GetProperty("Response")?.GetValue(e.Value) is HttpResponseMessage res && res.Content != null)
            {
                var content = new StreamContent(new CutStream(res.Content.ReadAsStream(), network.Token));
                foreach (var h in res.Content.Headers) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                res.Content = content;
            }
            lock (counted)
            {
                if (e.Key.EndsWith(".Start"))
                {
                    if (longLived) return;
                    if (counted.Add(req)) Interlocked.Increment(ref active);
                }
                else if (e.Key.EndsWith(".Stop") && counted.Remove(req)) Interlocked.Decrement(ref active);
            }
        }

        static CancellationTokenSource network = new CancellationTokenSource();
        public static void NetworkDown() => Interlocked.Exchange(ref network, new CancellationTokenSource()).Cancel();

        // A response stream whose reads fail, closing the connection, once the network has gone down.
        sealed class CutStream : Stream
        {
            readonly Stream inner;
            readonly CancellationToken down;
            public CutStream(Stream inner, CancellationToken down) { this.inner = inner; this.down = down; }
            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                using var both = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, down);
                try { return await inner.ReadAsync(buffer, both.Token); }
                catch (OperationCanceledException) when (down.IsCancellationRequested) { throw new IOException("Network is unreachable"); }
            }
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
            protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
