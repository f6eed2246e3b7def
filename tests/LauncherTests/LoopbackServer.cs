/*
 * The server starts listening in the constructor and serves from a background loop until Dispose
 * closes it. Routes are looked up on every request, so a test can change a route's answer between
 * calls.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LauncherTests;
/// <summary>
/// A test helper: an HTTP server on 127.0.0.1 that answers each path with the body set for it, or
/// 404, and counts the requests.
/// </summary>
public sealed class LoopbackServer : IDisposable {
    private readonly HttpListener _listener = new();
    public ConcurrentDictionary<string, (int Status, string Body)> Routes { get; } = new();
    public int Requests;
    public string Url { get; }

    public LoopbackServer() {
        // Port 0 lets the system pick a free port. The probe releases the port again so
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync() {
        while (_listener.IsListening) {
            HttpListenerContext context;
            // Closing the listener makes GetContextAsync throw, which ends the loop.
            try { context = await _listener.GetContextAsync(); } catch { return; }
            // The count is updated on the serving task while the test thread can read it.
            System.Threading.Interlocked.Increment(ref Requests);
            // Only the path is matched, so any query string is ignored.
            var (status, body) = Routes.TryGetValue(context.Request.Url!.AbsolutePath, out var route) ? route : (404, "");
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
