// A stand-in for the game's server (the address the code names, https://api.cardtable.example): player id by
// name, house balance and rewards, served over real HTTP on 127.0.0.1 at a free port. The host starts it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

public class GameServer : IDisposable
{
    public readonly Dictionary<string, int> PlayerIds = new Dictionary<string, int>();
    public float HouseBalance = 100000;
    public readonly List<(int UserId, float Amount)> Rewards = new List<(int UserId, float Amount)>();
    public string Url { get; }
    private readonly HttpListener listener = new HttpListener();

    public GameServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        listener.BeginGetContext(Serve, null);
    }

    private void Serve(IAsyncResult ar)
    {
        HttpListenerContext context;
        try { context = listener.EndGetContext(ar); listener.BeginGetContext(Serve, null); }
        catch (Exception) { return; }
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        object reply = null;
        lock (Rewards)
        {
            if (context.Request.HttpMethod == "GET" && path.StartsWith("/api/Players/by-name/")
                && PlayerIds.TryGetValue(path.Substring("/api/Players/by-name/".Length), out int id))
                reply = new { Id = id };
            else if (context.Request.HttpMethod == "GET" && path == "/api/House/balance")
                reply = new { Balance = HouseBalance };
            else if (context.Request.HttpMethod == "POST" && path == "/api/Rewards")
            {
                var body = JsonDocument.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).RootElement;
                Rewards.Add((body.GetProperty("UserId").GetInt32(), body.GetProperty("Amount").GetSingle()));
                reply = new { Ok = true };
            }
        }
        context.Response.StatusCode = reply == null ? 404 : 200;
        byte[] bytes = Encoding.UTF8.GetBytes(reply == null ? "{}" : JsonSerializer.Serialize(reply));
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public void Dispose() => listener.Close();
}
