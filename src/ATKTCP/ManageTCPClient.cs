/*
 * Keeps one TCP connection to port 8888 on the local loopback address, passes the received bytes
 * to a ManageFrame, and sends outgoing bytes on the same stream. Start runs a background loop that
 * connects, reads until the link ends, then connects again. After a failed connect it waits three
 * seconds before trying again. Parsed frames reach ManageCMD.ReceFrame through the FrameParsed
 * event. _client and _stream are shared by the receive loop, Stop and both SendAsync overloads.
 */
using System.Net.Sockets;
using DorleDor.BELMEZAProtocol;

namespace TELTAFEN.ATKTCP;

public class ManageTCPClient
{
    private TcpClient? _client;
    private NetworkStream? _stream;
    private CancellationTokenSource? _cts;
    private ManageFrame manageFrame;
    private ManageCMD cmd;

    public event Action<bool>? ConnectionChanged;

    public bool IsConnected { get; private set; }

    private readonly string _ip = "127.0.0.1";
    private readonly int _port = 8888;

    public ManageTCPClient(ManageCMD cmd)
    {
        this.cmd = cmd;
        manageFrame = new ManageFrame();
        // Subscribed before analysis starts, so frames parsed from the first bytes already reach
        // the command handler.
        manageFrame.FrameParsed += cmd.ReceFrame;
        manageFrame.StartAnalysisFrame();
    }

    public void Start()
    {
        _cts = new CancellationTokenSource();
        // Each call creates a new token source and starts the loop without awaiting it.
        Task.Run(() => ConnectLoop(_cts.Token));
    }

    public void Stop()
    {
        // Cancelling ends both loops at their next check; closing the stream and client makes a
        // pending read or connect fail into their catch blocks.
        _cts?.Cancel();
        _stream?.Close();
        _client?.Close();
    }

    private async Task ConnectLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                _client = new TcpClient();
                // The token is not passed here, so a Stop during a connect attempt takes effect
                // only after the attempt ends.
                await _client.ConnectAsync(_ip, _port);
                _stream = _client.GetStream();
                IsConnected = true;
                ConnectionChanged?.Invoke(true);
                // Returns when the link drops, and the while loop then makes a new connection at
                // once, with no delay.
                await ReceiveLoop(token);
            }
            catch (Exception)
            {
                _client?.Close();
                // Waits 3000 ms between failed attempts.
                await Task.Delay(3000, token);
            }
        }
    }

    private async Task ReceiveLoop(CancellationToken token)
    {
        byte[] buffer = new byte[1024];
        while (!token.IsCancellationRequested && _client!.Connected)
        {
            try
            {
                int read = await _stream!.ReadAsync(buffer, 0, buffer.Length, token);
                // A read of zero bytes means the peer closed the connection.
                if (read == 0)
                {
                    ConnectionChanged?.Invoke(false);
                    break;
                }

                // A full read hands over the whole 1024-byte buffer; a shorter one is copied to an
                // exact-size array, so a 10-byte read gives a 10-byte array.
                if (read == buffer.Length)
                {
                    manageFrame.AddData(buffer);
                    continue;
                }

                byte[] data = new byte[read];
                Buffer.BlockCopy(buffer, 0, data, 0, read);
                manageFrame.AddData(data);
            }
            catch (Exception)
            {
                ConnectionChanged?.Invoke(false);
                break;
            }
        }

        // Resets state so that the connect loop builds a fresh TcpClient.
        IsConnected = false;
        _stream?.Close();
        _client?.Close();
    }

    /// <summary>
    /// Returns true only after both write and flush finish; returns false if there is no open
    /// connection or anything throws. A negative count means the rest of the array, so a 10-byte
    /// array with offset 4 sends 6 bytes.
    /// </summary>
    public async Task<bool> SendAsync(byte[] data, int offset = 0, int count = -1, CancellationToken? token = default)
    {
        try
        {
            if (_client != null && _client.Connected && _stream != null)
            {
                if (count < 0)
                {
                    count = data.Length - offset;
                }

                await _stream.WriteAsync(data, offset, count, token ?? CancellationToken.None);
                await _stream.FlushAsync(token ?? CancellationToken.None);
                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Sends the whole array, with the same true/false rules as the overload above.
    /// </summary>
    public async Task<bool> SendAsync(byte[] data, CancellationToken? token = default)
    {
        try
        {
            if (_client != null && _client.Connected && _stream != null)
            {
                await _stream.WriteAsync(data, 0, data.Length, token ?? CancellationToken.None);
                await _stream.FlushAsync(token ?? CancellationToken.None);
                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }
}
