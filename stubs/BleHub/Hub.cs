// Stand-in for the BLE hub program (ble_server) that the app reaches at 127.0.0.1:8888, and for the
// instruments behind it. It speaks the hub protocol as the app's code uses it (see shared/hub-protocol.md);
// every reply is built from the simulated instruments' state. It is not the real hub.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BleHub;

public static class Hub
{
    public const ushort StatusOk = 0xFFFF, StatusBleSendErr = 0x0001, StatusRetErr = 0x0003;

    static readonly object Sync = new();
    static readonly Instrument[] Instruments =
    {
        new Dm40("DM40C", "AA:40:00:00:00:01"),
        new HotPlate("HP15", "AA:15:00:00:00:02", false),
        new HotPlate("HP20", "AA:20:00:00:00:03", true),
        new El15("EL15", "AA:15:00:00:00:04"),
    };
    static readonly Instrument[] Slots = new Instrument[4];
    static readonly bool[] Connected = new bool[4];
    static readonly List<TcpClient> Clients = new();
    static bool scanned;
    static TcpListener listener;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 8888);
        Console.WriteLine("BLE hub stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>The simulated instrument of that name, for what a user does on the instrument itself.</summary>
    public static Instrument Find(string name) => Instruments.First(i => i.Name == name);

    /// <summary>Starts listening on 127.0.0.1; a second call does nothing.</summary>
    public static void Start(int port = 8888)
    {
        lock (Sync)
        {
            if (listener != null) return;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }
        _ = Task.Run(() => AcceptLoop(listener));
    }

    /// <summary>Stops listening and drops every client, as when the hub program exits.</summary>
    public static void Stop()
    {
        lock (Sync)
        {
            listener?.Stop();
            listener = null;
            Clients.ForEach(c => c.Close());
            Clients.Clear();
        }
    }

    static async Task AcceptLoop(TcpListener server)
    {
        try
        {
            while (true)
            {
                var client = await server.AcceptTcpClientAsync();
                lock (Sync) Clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
    }

    static async Task Serve(TcpClient client)
    {
        using var stream = client.GetStream();
        var buf = new List<byte>();
        var chunk = new byte[1024];
        try
        {
            int read;
            while ((read = await stream.ReadAsync(chunk)) > 0)
            {
                buf.AddRange(chunk.Take(read));
                while (TryTakeFrame(buf, out var idx, out var fn, out var data))
                {
                    byte[] reply;
                    lock (Sync) reply = Handle(idx, fn, data);
                    await stream.WriteAsync(reply);
                }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException) { }
    }

    /// <summary>Cuts one request "EF idx dev(2) fn len(2) data chk" off the front of buf; skips bytes that start no valid frame.</summary>
    static bool TryTakeFrame(List<byte> buf, out byte idx, out byte fn, out byte[] data)
    {
        idx = fn = 0; data = null;
        while (buf.Count > 0)
        {
            if (buf[0] != 0xEF) { buf.RemoveAt(0); continue; }
            if (buf.Count < 8) return false;
            int len = buf[5] | buf[6] << 8;
            if (buf.Count < 8 + len) return false;
            if (Check(buf.Take(7 + len)) != buf[7 + len]) { buf.RemoveAt(0); continue; }
            idx = buf[1]; fn = buf[4];
            data = buf.Skip(7).Take(len).ToArray();
            buf.RemoveRange(0, 8 + len);
            return true;
        }
        return false;
    }

    static byte Check(IEnumerable<byte> bytes) => (byte)((256 - bytes.Sum(b => b) % 256) & 0xFF);

    static byte[] Reply(byte idx, ushort status, byte fn, byte[] data)
    {
        var frame = new List<byte> { 0xFF, idx, (byte)status, (byte)(status >> 8), fn, (byte)data.Length, (byte)(data.Length >> 8) };
        frame.AddRange(data);
        frame.Add(Check(frame));
        return frame.ToArray();
    }

    static byte[] Handle(byte idx, byte fn, byte[] data)
    {
        if (idx == 0xFF) return HandleHub(fn, data);
        if (idx > 3 || Slots[idx] == null || !Connected[idx]) return Reply(idx, StatusBleSendErr, fn, []);
        byte[] answer;
        try
        {
            answer = Slots[idx].Handle(fn, data);
        }
        catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException)
        {
            answer = null; // a request too short for its function
        }
        return answer == null ? Reply(idx, StatusRetErr, fn, []) : Reply(idx, StatusOk, fn, answer);
    }

    static byte[] HandleHub(byte fn, byte[] data)
    {
        switch (fn)
        {
            case 0x00:
            case 0x02:
            case 0x06:
                return Reply(0xFF, StatusOk, fn, []);
            case 0x01:
                scanned = true;
                return Reply(0xFF, StatusOk, fn, []);
            case 0x03:
            case 0x04:
                {
                    if (data.Length < 1 || data[0] > 3) return Reply(0xFF, StatusRetErr, fn, []);
                    var uuid = Encoding.UTF8.GetString(data, 1, data.Length - 1);
                    var dev = Instruments.FirstOrDefault(i => i.Uuid == uuid);
                    if (dev == null) return Reply(0xFF, StatusRetErr, fn, []);
                    if (fn == 0x04)
                    {
                        Connected[data[0]] = false;
                        return Reply(0xFF, StatusOk, fn, []);
                    }
                    Slots[data[0]] = dev;
                    Connected[data[0]] = true;
                    return Reply(0xFF, StatusOk, fn, [(byte)dev.Type, (byte)(dev.Type >> 8), dev.Mode]);
                }
            case 0x05:
                var list = scanned ? string.Join(",", Instruments.Select(i => $"[{i.Name},{i.Uuid}]")) : "";
                return Reply(0xFF, StatusOk, fn, Encoding.UTF8.GetBytes(list));
            default:
                return Reply(0xFF, StatusRetErr, fn, []);
        }
    }
}
