// Stands in for the POS application's customer display gateway: it listens on localhost:15900,
// accepts the customer display page's WebSocket connections and sends each line typed on standard
// input (one JSON message a line) as a text message to every connected display.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://localhost:15900");
var app = builder.Build();
app.UseWebSockets();

var displays = new ConcurrentDictionary<WebSocket, bool>();

app.Run(async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }

    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    displays[socket] = true;
    try
    {
        // The page sends nothing; reading keeps the connection open until it closes.
        var buffer = new byte[1024];
        while ((await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close)
        {
        }
    }
    catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
    {
    }
    finally
    {
        displays.TryRemove(socket, out _);
    }
});

await app.StartAsync();

string? line;
while ((line = Console.ReadLine()) != null)
{
    byte[] message = Encoding.UTF8.GetBytes(line);
    foreach (WebSocket socket in displays.Keys)
    {
        try
        {
            await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
            displays.TryRemove(socket, out _);
        }
    }
}

await app.StopAsync();
