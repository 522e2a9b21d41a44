// Stand-in for the game's telemetry server (telemetry.example/data): a plain stand-in, not the game maker's server.
// Plain HTTP/1.1 on 127.0.0.1. The game reaches it as its HTTP proxy (HTTP_PROXY), so a request line comes in proxy
// form ("POST http://telemetry.example/data HTTP/1.1"); each body posted to /data is saved to a file of its folder
// and answered 200.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class TelemetryServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly string folder;

    public TelemetryServer(int port, string folder)
    {
        this.folder = Directory.CreateDirectory(folder).FullName;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Accept();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    // dotnet run --project stubs/TelemetryServer -- --port N --dir DIR; then the game with HTTP_PROXY=http://127.0.0.1:N
    public static void Main(string[] args)
    {
        int port = Array.IndexOf(args, "--port"), dir = Array.IndexOf(args, "--dir");
        using var server = new TelemetryServer(port >= 0 ? int.Parse(args[port + 1]) : 8080, dir >= 0 ? args[dir + 1] : "TelemetryRuns");
        Console.WriteLine($"Telemetry stand-in on http://127.0.0.1:{server.Port}, saving runs to {server.folder}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => listener.Stop();

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var data = new MemoryStream();
                var chunk = new byte[8192];
                int headerEnd;
                while ((headerEnd = data.GetBuffer().AsSpan(0, (int)data.Length).IndexOf("\r\n\r\n"u8)) < 0)
                {
                    int read = await stream.ReadAsync(chunk);
                    if (read == 0)
                        return;
                    data.Write(chunk, 0, read);
                }
                string[] lines = Encoding.ASCII.GetString(data.GetBuffer(), 0, headerEnd).Split("\r\n");
                string[] request = lines[0].Split(' ');
                int length = 0;
                foreach (string line in lines)
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(line.Substring(15).Trim());
                }
                while (data.Length < headerEnd + 4 + length)
                {
                    int read = await stream.ReadAsync(chunk);
                    if (read == 0)
                        return;
                    data.Write(chunk, 0, read);
                }
                string status = "404 Not Found";
                if (request[0] == "POST" && new Uri(new Uri("http://telemetry.example"), request[1]).AbsolutePath == "/data")
                {
                    string path = Path.Combine(folder, $"run-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.json");
                    await File.WriteAllBytesAsync(path, data.GetBuffer().AsMemory(headerEnd + 4, length));
                    Console.WriteLine($"Telemetry stand-in: saved {length} bytes to {path}");
                    status = "200 OK";
                }
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine($"Telemetry stand-in: bad request: {e.Message}");
            }
        }
    }
}
