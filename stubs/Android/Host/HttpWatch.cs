// Stand-in helper (no Android counterpart): counts the app's HTTP requests in flight (long-lived SignalR connect/poll requests aside) for Host.WaitIdle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;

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
            lock (counted)
            {
                if (e.Key.EndsWith(".Start"))
                {
                    var path = req.RequestUri?.AbsolutePath ?? "";
                    if (path.EndsWith("/connect") || path.EndsWith("/poll") || path.EndsWith("/reconnect")) return;
                    if (counted.Add(req)) Interlocked.Increment(ref active);
                }
                else if (e.Key.EndsWith(".Stop") && counted.Remove(req)) Interlocked.Decrement(ref active);
            }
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
