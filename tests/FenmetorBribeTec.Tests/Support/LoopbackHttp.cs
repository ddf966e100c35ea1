/*
 * Serves HTTP on a free loopback port. The constructor finds a free port by briefly binding a
 * TcpListener to port 0, then starts an HttpListener on that port. A background loop takes each
 * request, records its method, path with query, headers and body, and answers with the next queued
 * reply, or with 404 and an empty body when none is queued. Dispose stops the listener, which ends
 * the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// A one-route HTTP listener on 127.0.0.1 for tests: it records every request and answers with
    /// the replies queued by the test, in order.
    /// </summary>
    public sealed class LoopbackHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentQueue<(int Status, string Body, Dictionary<string, string> Headers)> _replies = new();

        public LoopbackHttp()
        {
            // Port 0 lets the system choose a free port, which the probe releases before the
            // HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // The serve loop runs in the background until the listener stops.
            _ = Task.Run(ServeAsync);
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}";

        public List<(string Method, string Url, WebHeaderCollection Headers, string Body)> Requests { get; } = new();

        public void Reply(int status, string body, Dictionary<string, string> headers = null)
        {
            _replies.Enqueue((status, body, headers ?? new Dictionary<string, string>()));
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // GetContextAsync fails once the listener is stopped or closed, and returning
                    // here ends the loop.
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var body = await reader.ReadToEndAsync().ConfigureAwait(false);
                    // The list is locked while adding, because this loop runs apart from the
                    // test's thread.
                    lock (Requests)
                    {
                        Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, (WebHeaderCollection)context.Request.Headers, body));
                    }
                }

                // Replies are used in the order Reply was called, one per request: after two Reply
                // calls, a third request gets 404.
                var reply = _replies.TryDequeue(out var next) ? next : (Status: 404, Body: "", Headers: new Dictionary<string, string>());
                context.Response.StatusCode = reply.Status;
                foreach (var header in reply.Headers)
                {
                    context.Response.AddHeader(header.Key, header.Value);
                }

                var bytes = System.Text.Encoding.UTF8.GetBytes(reply.Body);
                // Every reply is labelled application/json.
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stopping makes IsListening false and fails the pending GetContextAsync, so
            // ServeAsync returns.
            _listener.Stop();
            _listener.Close();
        }
    }
}
