// Stand-in for the DM40, HP15/HP20 and EL15 instruments behind the BLE hub: each keeps the state that the
// app sets, moves its measured values a little over time, and builds its replies from that state.
using System.Text;

namespace BleHub;

public abstract class Instrument(string name, string uuid, ushort type, byte mode)
{
    protected static readonly Random Rnd = new();
    DateTime last = DateTime.UtcNow;

    public string Name { get; set; } = name;
    public string Uuid { get; } = uuid;
    public ushort Type { get; } = type;
    public byte Mode { get; } = mode;

    /// <summary>Reply data for a request, or null when the function is unknown.</summary>
    public byte[] Handle(byte fn, byte[] data)
    {
        var now = DateTime.UtcNow;
        Advance((now - last).TotalSeconds);
        last = now;
        return Answer(fn, data);
    }

    protected abstract void Advance(double seconds);
    protected abstract byte[] Answer(byte fn, byte[] data);

    protected byte[] SetName(byte[] data)
    {
        Name = Encoding.ASCII.GetString(data).TrimEnd('\0');
        return [];
    }

    protected byte[] NameBytes() => Encoding.ASCII.GetBytes(Name);

    protected static double Noise(double value, double share) => value * (1 + (Rnd.NextDouble() * 2 - 1) * share);
}

/// <summary>DM40 multimeter (model 0x43 = DM40C).</summary>
public class Dm40(string name, string uuid) : Instrument(name, uuid, 0x0305, 0x43)
{
    static readonly double[] VoltRanges = [0.6, 6, 60, 600, 1000];
    static readonly double[] CurrRanges = [0.0006, 0.006, 0.06, 0.6, 6, 10];
    static readonly double[] ResRanges = [600, 6e3, 60e3, 600e3, 6e6, 60e6];

    byte gear, range = 5, mode, hold, rel;
    double relRef;
    (double value, byte unit, bool overload) held;

    protected override void Advance(double seconds) { }

    /// <summary>The present reading of the gear in the unit it is shown in.</summary>
    (double value, byte unit, bool overload) Measure()
    {
        switch (gear)
        {
            case 0:
                {
                    double v = Noise(mode == 0 ? 5.0 : 230.0, 0.002);
                    bool ovl = range < VoltRanges.Length && v > VoltRanges[range];
                    return range == 0 ? (v * 1000, (byte)0, ovl) : (v, (byte)1, ovl);
                }
            case 1:
                {
                    double a = Noise(0.1234, 0.002);
                    bool ovl = range < CurrRanges.Length && a > CurrRanges[range];
                    return range <= 1 ? (a * 1e6, (byte)0, ovl) : range <= 3 || range > 5 ? (a * 1000, (byte)1, ovl) : (a, (byte)2, ovl);
                }
            case 2:
                {
                    double r = Noise(mode == 0 ? 1000 : 12.3, 0.001);
                    bool ovl = range < ResRanges.Length && r > ResRanges[range];
                    return r >= 1000 ? (r / 1000, (byte)1, ovl) : (r, (byte)0, ovl);
                }
            case 3:
                return (Noise(10.0, 0.003), 1, false);
            case 4:
                return (Noise(mode == 0 ? 0.612 : 12.3, 0.002), mode, false);
            default:
                return (Noise(mode == 0 ? 50.0 : 25.0, 0.002), 0, false);
        }
    }

    static byte Power(double value)
    {
        double abs = Math.Abs(value);
        return (byte)(abs < 10 ? 3 : abs < 100 ? 2 : abs < 1000 ? 1 : 0);
    }

    protected override byte[] Answer(byte fn, byte[] data)
    {
        switch (fn)
        {
            case 0xA3:
                range = (byte)(gear == 0 ? 5 : 6);
                return [];
            case 0xA4:
                hold = data[0];
                held = Measure();
                return [];
            case 0xA5:
                rel = data[0];
                relRef = rel == 1 ? Measure().value : 0;
                return [];
            case 0xA6:
                (gear, range, mode) = (data[0], data[1], data[2]);
                hold = rel = 0;
                relRef = 0;
                return [];
            case 0xA7:
                return SetName(data);
            case 0xA8:
                return NameBytes();
            case 0xA9:
                return RealTime();
            default:
                return null;
        }
    }

    byte[] RealTime()
    {
        var (value, unit, overload) = hold == 1 ? held : Measure();
        value -= relRef;
        byte power = Power(value);
        ushort raw = overload ? (ushort)0xFFFF : (ushort)Math.Round(Math.Abs(value) * Math.Pow(10, power));
        bool ac = gear <= 1 && mode != 0;
        ushort freq = (ushort)Math.Round(Noise(50.0, 0.001) * 100);
        var d = new byte[26];
        d[0] = gear; d[1] = range; d[2] = mode; d[3] = 4; d[4] = 0; d[5] = rel; d[6] = 0; d[7] = hold;
        if (ac)
        {
            d[8] = 1; d[9] = 0; d[10] = 2; d[11] = 0;
            BitConverter.GetBytes(freq).CopyTo(d, 20);
        }
        d[16] = 1; d[17] = unit; d[18] = power; d[19] = (byte)(value < 0 ? 1 : 0);
        BitConverter.GetBytes(raw).CopyTo(d, 24);
        return d;
    }
}

/// <summary>HP15 or HP20 heating platform: thermostat T1..T4, reflow profile (PH/SK/RF/CL) and presets.</summary>
public class HotPlate(string name, string uuid, bool hp20) : Instrument(name, uuid, hp20 ? (ushort)0x0209 : (ushort)0x0207, 0)
{
    readonly ushort[] thermostat = [150, 200, 250, 300];
    // heatT, heatTime, soakT, soakTime, reflowT, reflowTime, coolT, coolTime
    readonly ushort[] reflow = [150, 60, 180, 60, 230, 40, 50, 60];

    /// <summary>T1..T4 as stored on the platform (its own keys change them too).</summary>
    public ushort[] Thermostat => thermostat;

    /// <summary>The reflow profile as stored on the platform (its own keys change it too).</summary>
    public ushort[] Reflow => reflow;
    int interfaceState = hp20 ? 1 : 2;
    int preset;

    /// <summary>1 reflow, 2 thermostat, 4 repair: set on the platform itself, never by the app.</summary>
    public int InterfaceState
    {
        get => interfaceState;
        set => (interfaceState, clock) = (value, 0);
    }
    double temp = 25, heatW, clock;

    /// <summary>Where the repeating reflow profile stands: its stage (PH, SK, RF, CL) and the seconds left in it.</summary>
    (int stage, double left) ReflowPosition()
    {
        double t = clock % (reflow[1] + reflow[3] + reflow[5] + reflow[7]);
        for (int s = 0; s < 3; s++)
        {
            if (t < reflow[s * 2 + 1]) return (s, reflow[s * 2 + 1] - t);
            t -= reflow[s * 2 + 1];
        }
        return (3, reflow[7] - t);
    }

    int Stage => ReflowPosition().stage;

    int Target => interfaceState == 1 ? reflow[Stage * 2] : thermostat[preset];

    protected override void Advance(double seconds)
    {
        clock += seconds;
        double gap = Target - temp;
        temp += gap * Math.Min(1, seconds * 0.3);
        heatW = Math.Clamp(gap * 2 + (temp - 25) * 0.2, 0, 100);
    }

    protected override byte[] Answer(byte fn, byte[] data)
    {
        switch (fn)
        {
            case 0xA3:
                // index 4 (HP20's "T5") is the value of the preset in use
                thermostat[data[0] < 4 ? data[0] : preset] = BitConverter.ToUInt16(data, 1);
                return [];
            case 0xA4:
                return thermostat.SelectMany(BitConverter.GetBytes).ToArray();
            case 0xA5:
                preset = data[0];
                clock = 0;
                return [];
            case 0xA6:
                if (hp20)
                {
                    for (int i = 0; i < 8; i++) reflow[i] = BitConverter.ToUInt16(data, i * 2);
                }
                else
                {
                    (reflow[0], reflow[1], reflow[2], reflow[3]) = (data[0], data[1], data[2], data[3]);
                    (reflow[4], reflow[5], reflow[6], reflow[7]) = (BitConverter.ToUInt16(data, 4), data[6], data[7], BitConverter.ToUInt16(data, 8));
                }
                return [];
            case 0xA7:
                return hp20
                    ? reflow.SelectMany(BitConverter.GetBytes).ToArray()
                    : [(byte)reflow[0], (byte)reflow[1], (byte)reflow[2], (byte)reflow[3], (byte)reflow[4], (byte)(reflow[4] >> 8),
                       (byte)reflow[5], (byte)reflow[6], (byte)reflow[7], (byte)(reflow[7] >> 8)];
            case 0xA8:
                return SetName(data);
            case 0xA9:
                return NameBytes();
            case 0xAA:
                return RealTime();
            default:
                return null;
        }
    }

    byte[] RealTime()
    {
        int seconds;
        if (interfaceState == 1)
        {
            seconds = (int)ReflowPosition().left;
        }
        else
        {
            seconds = (int)clock;
        }
        int stage = interfaceState == 1 ? Stage : preset;
        bool fan = temp > Target + 5;
        ushort stateInfo = (ushort)((Target & 0x3FF) | (stage & 0x03) << 10 | (interfaceState & 0x07) << 12);
        ushort stateInfo2 = (ushort)((seconds % 60) | (seconds / 60 % 64) << 6 | (fan ? 1 : 0) << 13);
        var d = new List<byte>(BitConverter.GetBytes((ushort)Math.Round(Noise(temp, 0.002))));
        d.Add(100);
        if (hp20) d.AddRange(BitConverter.GetBytes((short)240)); else d.Add(200);
        d.Add(4);
        d.Add((byte)Math.Round(heatW));
        d.AddRange(BitConverter.GetBytes(stateInfo));
        d.AddRange(BitConverter.GetBytes(stateInfo2));
        return d.ToArray();
    }
}

/// <summary>EL15 electronic load on a 12 V source with 0.1 Ω inside: basic CC/CV/CR/CP and battery CAP/DCR.</summary>
public class El15(string name, string uuid) : Instrument(name, uuid, 0x0307, 0)
{
    const double Source = 12, Inner = 0.1, PowerLimit = 150;
    readonly float[] setPoint = [1.0f, 10.0f, 10.0f, 10.0f];
    float discharge = 1.0f;
    byte measurement = 1, workMode, output, lockFlag, alarm;
    double workSeconds, capacity, energy;

    (double volt, double amp) Load()
    {
        if (output == 0) return (Source, 0);
        double amp;
        if (measurement == 2) amp = discharge;
        else if (workMode == 0) amp = setPoint[0];
        else if (workMode == 1) amp = Math.Clamp((Source - setPoint[1]) / Inner, 0, 20);
        else if (workMode == 2) amp = Source / (setPoint[2] + Inner);
        else
        {
            double disc = Source * Source - 4 * Inner * setPoint[3];
            amp = disc >= 0 ? (Source - Math.Sqrt(disc)) / (2 * Inner) : Source / (2 * Inner);
        }
        return (Math.Max(0, Source - amp * Inner), amp);
    }

    protected override void Advance(double seconds)
    {
        var (volt, amp) = Load();
        if (output == 1 && volt * amp > PowerLimit)
        {
            alarm = 3;
            output = 0;
            return;
        }
        if (output == 0) return;
        workSeconds += seconds;
        capacity += amp * seconds / 3.6;
        energy += volt * amp * seconds / 3.6;
    }

    protected override byte[] Answer(byte fn, byte[] data)
    {
        switch (fn)
        {
            case 0xA0:
                return SetName(data);
            case 0xA1:
                return NameBytes();
            case 0xA5:
                (measurement, workMode) = (data[0], data[1]);
                return [];
            case 0xA6:
                if (measurement == 1) setPoint[workMode] = BitConverter.ToSingle(data, 0);
                return [];
            case 0xA7:
                discharge = BitConverter.ToSingle(data, 0);
                return [];
            case 0xA8:
                return RealTime();
            case 0xA9:
                lockFlag = data[0];
                if (data[1] == 1) alarm = 0;
                if (output == 0 && data[2] == 1) workSeconds = capacity = energy = 0;
                output = data[2];
                return [];
            case 0xAA:
                return BitConverter.GetBytes(discharge);
            default:
                return null;
        }
    }

    byte[] RealTime()
    {
        var (volt, amp) = Load();
        volt = Noise(volt, 0.001);
        amp = Noise(amp, 0.002);
        double temperature = 25 + volt * amp * 0.3;
        var d = new List<byte> { alarm, 0, lockFlag, output, (byte)(volt * amp > 20 ? 1 : 0), workMode, measurement };
        d.AddRange(BitConverter.GetBytes((float)volt));
        d.AddRange(BitConverter.GetBytes((float)amp));
        if (measurement == 1)
        {
            d.AddRange(BitConverter.GetBytes(setPoint[workMode]));
            d.AddRange(BitConverter.GetBytes((float)temperature));
            d.AddRange(BitConverter.GetBytes((int)workSeconds));
        }
        else if (workMode == 0)
        {
            d.AddRange(BitConverter.GetBytes((float)capacity));
            d.AddRange(BitConverter.GetBytes((float)energy));
            d.AddRange(BitConverter.GetBytes((int)workSeconds));
        }
        else
        {
            d.AddRange(BitConverter.GetBytes((float)Noise(Inner * 1000, 0.01)));
            d.AddRange(BitConverter.GetBytes((float)amp));
            d.AddRange(BitConverter.GetBytes((float)amp));
        }
        return d.ToArray();
    }
}
