// Stand-in for the vendor's download server: a small HTTP server on 127.0.0.1 that serves the files under
// files/ by the request's path. The program reaches it unchanged through the standard http_proxy setting,
// so a proxy-style request "GET http://downloads.example/<path> HTTP/1.1" arrives here. Not the real server.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UpdateServer;

public static class Server
{
    static TcpListener listener;

    public static void Main(string[] args)
    {
        int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
        Console.WriteLine($"update server stand-in on 127.0.0.1:{port}; start the program with http_proxy=http://127.0.0.1:{port}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts serving on 127.0.0.1 (port 0 picks a free one) and returns the port.</summary>
    public static int Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static async Task Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var request = (await reader.ReadLineAsync())?.Split(' ');
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
            if (request is not { Length: 3 }) return;

            // absolute form through a proxy, or origin form when asked directly
            string path = Uri.TryCreate(request[1], UriKind.Absolute, out var uri) ? uri.AbsolutePath : request[1].Split('?')[0];
            string root = Path.Combine(AppContext.BaseDirectory, "files");
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
            bool found = request[0] == "GET" && file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file);

            byte[] body = found ? await File.ReadAllBytesAsync(file) : Encoding.ASCII.GetBytes("not found");
            string head = $"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Type: application/octet-stream\r\n" +
                          $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            await stream.WriteAsync(body);
        }
    }
}
