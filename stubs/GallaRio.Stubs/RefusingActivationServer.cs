// STAND-IN: this file is a stand-in for GallaRio's licence (activation) server, which cannot run here.
// It never issues a licence: every request, activate and deactivate alike, is answered 404.

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace GallaRio.Stubs;

/// <summary>
/// Stand-in for the activation server: an <see cref="HttpListener"/> on a free port of 127.0.0.1 that
/// refuses every request with 404 Not Found, so an activation reads as an unknown key and a release
/// as a failed one. Point an <c>HttpClient</c>'s BaseAddress at <see cref="BaseAddress"/>.
/// </summary>
public sealed class RefusingActivationServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _loop;

    public RefusingActivationServer()
    {
        BaseAddress = new Uri($"http://127.0.0.1:{FreePort()}/");
        _listener.Prefixes.Add(BaseAddress.ToString());
        _listener.Start();
        _loop = Task.Run(RefuseAllAsync);
    }

    /// <summary>The root the activation client's request paths are resolved against.</summary>
    public Uri BaseAddress { get; }

    public void Dispose()
    {
        // Cancelled before the listener closes: a GetContextAsync begun while it closes may never complete, and the
        // loop must not wait for it.
        _stop.Cancel();
        _listener.Close();
        try
        {
            _loop.Wait();
        }
        catch (AggregateException)
        {
            // The loop ends with the listener's own exception once it is closed.
        }
        _stop.Dispose();
    }

    private async Task RefuseAllAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync().WaitAsync(_stop.Token);
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException
                or OperationCanceledException)
            {
                return;
            }

            // The request body is read to its end so the client sees a clean answer, then refused.
            await context.Request.InputStream.CopyToAsync(Stream.Null);
            context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            context.Response.Close();
        }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
