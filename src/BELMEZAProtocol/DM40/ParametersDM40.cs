using TELTAFEN.BELMEZAUtils;
using Avalonia.Media.Imaging;

namespace TELTAFEN.BELMEZAProtocol.DM40;

/// <summary>
/// Decoded DM40 state from the live-data frame, the pending bytes for set commands, and the range
/// and unit label tables.
/// </summary>
public class ParametersDM40
{
    public static class AppGear
    {
        public const byte GearVol = 0;
        public const byte GearCurr = 1;
        public const byte GearRes = 2;
        public const byte GearFre = 3;
        public const byte GearCap = 4;
        public const byte GearTemp = 5;
    }

    public string BleName
    {
        get => bleName;
        set => bleName = value;
    }
     

    private byte auto;
    public byte Auto
    {
        get => auto;
        set => auto = value;
    }
    private byte hold;
    public byte Hold
    {
        get => hold;
        set => hold = value;
    }
    private byte relValue;

    public byte RelValue
    {
        get => relValue;
        set => relValue = value;
    }
    private byte gear;
    public byte Gear
    {
        get => gear;
        set => gear = value;
    }
    private byte gearMode;
    public byte GearMode
    {
        get => gearMode;
        set => gearMode = value;
    }
    private byte gearRange;
    public byte GearRange
    {
        get => gearRange;
        set => gearRange = value;
    }

    private byte gearValue;
    public byte GearValue
    {
        get => gearValue;
        set => gearValue = value;
    }

    private byte devBattery;
    public byte DevBattery
    {
        get => devBattery;
        set => devBattery = value;
    }
    private byte devCharge;
    public byte DevCharge
    {
        get => devCharge;
        set => devCharge = value;
    }
    private byte rel;
    public byte Rel
    {
        get => rel;
        set => rel = value;
    }
    private byte mainValueMode;
    public byte MainValueMode
    {
        get => mainValueMode;
        set => mainValueMode = value;
    }

    private byte mainValueUnit;
    public byte MainValueUnit
    {
        get => mainValueUnit;
        set => mainValueUnit = value;
    }

    private byte mainValuePower;
    public byte MainValuePower
    {
        get => mainValuePower;
        set => mainValuePower = value;
    }
    private byte mainValueSign;
    public byte MainValueSign
    {
        get => mainValueSign;
        set => mainValueSign = value;
    }
    private byte secValueMode1;

    public byte SecValueMode1
    {
        get => secValueMode1;
        set => secValueMode1 = value;
    }

    private byte secValueUnit1;

    public byte SecValueUnit1
    {
        get => secValueUnit1;
        set => secValueUnit1 = value;
    }

    private byte secValuePower1;

    public byte SecValuePower1
    {
        get => secValuePower1;
        set => secValuePower1 = value;
    }
    private byte secValueSign1;

    public byte SecValueSign1
    {
        get => secValueSign1;
        set => secValueSign1 = value;
    }
    private byte secValueMode2;

    public byte SecValueMode2
    {
        get => secValueMode2;
        set => secValueMode2 = value;
    }

    private byte secValueUnit2;

    public byte SecValueUnit2
    {
        get => secValueUnit2;
        set => secValueUnit2 = value;
    }

    private byte secValuePower2;

    public byte SecValuePower2
    {
        get => secValuePower2;
        set => secValuePower2 = value;
    }
    private byte secValueSign2;

    public byte SecValueSign2
    {
        get => secValueSign2;
        set => secValueSign2 = value;
    }

    public byte SetHoldValue { get; set; }
    public byte SetRelValue { get; set; }
    private byte devLock;

    public byte DevLock
    {
        get => devLock;
        set => devLock = value;
    }

    /// <summary>
    /// Model byte: 0x41, 0x42 and 0x43 select the first, second and third entry of each range
    /// table.
    /// </summary>
    public byte DevModel { get; set; } = 0x43;

    private ushort secValue1;
    private ushort secValue2;
    private ushort mainValue;
    public ushort SecValue1
    {
        get => secValue1;
        set => secValue1 = value;
    }

    public ushort SecValue2
    {
        get => secValue2;
        set => secValue2 = value;
    }

    public ushort MainValue
    {
        get => mainValue;
        set => mainValue = value;
    }

    private byte setGearValue;
    private byte setGearRange;
    private byte setGearMode;
    public ParametersDM40()
    {
        Init();
    }

    public byte SetGearValue
    {
        get => setGearValue;
        set => setGearValue = value;
    }

    public byte SetGearRange
    {
        get => setGearRange;
        set => setGearRange = value;
    }

    public byte SetGearMode
    {
        get => setGearMode;
        set => setGearMode = value;
    }
    /// <summary>
    /// Starts true, so a fresh instance counts as connected until ExecutionRes sees failures.
    /// </summary>
    public bool bleConn = true;

    private string bleName = string.Empty;
    public string[] VoltageRange;
    public string[] VoltageRange0 = new[] { "400mV", "500mV", "600mV" };
    public string[] VoltageRange1 = new[] { "4V", "5V", "6V" };
    public string[] VoltageRange2 = new[] { "40V", "50V", "60V" };
    public string[] VoltageRange3 = new[] { "400V", "500V", "600V" };
    public string[] VoltageUnit;
    public string[] CurrentRange;
    public string[] CurrentUnit;
    public string[] ResistanceRnage;
    public string[] ResistanceUnit;
    public string[] CapacitanceUnit;
    public string[] DiodeUnit;
    public string[] FrequencyUnit;
    public string[] TemperatureUnit;
    /// <summary>
    /// Last mode seen or chosen in the resistance gear, kept across gear changes.
    /// </summary>
    public byte Rgearmode = 0;
    /// <summary>
    /// Shown for overload; MainShowStr uses "0L" without the leading spaces.
    /// </summary>
    public static string OL = "  0L";
    /// <summary>
    /// The three change flags start true, so the first poll raises every change event.
    /// </summary>
    private bool gearFlag = true;

    public bool GarFlag
    {
        get => gearFlag;
        set => gearFlag = value;
    }

    private bool decLenFlag = true;

    public bool DecLenFlag
    {
        get => decLenFlag;
        set => decLenFlag = value;
    }

    private bool mainUnitFlag = true;

    public bool MainUnitFlag
    {
        get => mainUnitFlag;
        set => mainUnitFlag = value;
    }
     
    /// <summary>
    /// Example: 0x42 gives index 1, so GetVoltageRange0 is "500mV". Anything above 0x43 falls back
    /// to 0; values below 0x41 give a negative index and the range getters throw.
    /// </summary>
    public int devModelIndex => DevModel <= 0x43 ? DevModel - 0x41 : 0;

    public string GetVoltageRange0 => VoltageRange0[devModelIndex];
    public string GetVoltageRange1 => VoltageRange1[devModelIndex];
    public string GetVoltageRange2 => VoltageRange2[devModelIndex];
    public string GetVoltageRange3 => VoltageRange3[devModelIndex];

    public string GetCurrentRange0 => new[] { "400uA", "500uA", "600uA" }[devModelIndex];
    public string GetCurrentRange1 => new[] { "4000uA", "5000uA", "6000uA" }[devModelIndex];
    public string GetCurrentRange2 => new[] { "40mA", "50mA", "60mA" }[devModelIndex];
    public string GetCurrentRange3 => new[] { "400mA", "500mA", "600mA" }[devModelIndex];
    public string GetCurrentRange4 => new[] { "4A", "5A", "6A" }[devModelIndex];

    public string GetResistanceRnage0 => new[] { "400Ω", "500Ω", "600Ω" }[devModelIndex];
    public string GetResistanceRnage1 => new[] { "4KΩ", "5KΩ", "6KΩ" }[devModelIndex];
    public string GetResistanceRnage2 => new[] { "40KΩ", "50KΩ", "60KΩ" }[devModelIndex];
    public string GetResistanceRnage3 => new[] { "400KΩ", "500KΩ", "600KΩ" }[devModelIndex];
    public string GetResistanceRnage4 => new[] { "4MΩ", "5MΩ", "6MΩ" }[devModelIndex];
    public string GetResistanceRnage5 => new[] { "40MΩ", "50MΩ", "60MΩ" }[devModelIndex];

    /// <summary>
    /// Range tables are built from DevModel at this moment. Changing DevModel later does not
    /// rebuild them unless Init runs again.
    /// </summary>
    public void Init()
    {
        // Entries 0–3 depend on the model, followed by the fixed 1000V, AUTO and AUTO+.
        VoltageRange = new[]
        {
           GetVoltageRange0,
            GetVoltageRange1,
            GetVoltageRange2,
            GetVoltageRange3,
            "1000V","AUTO","AUTO+"
        };
        VoltageUnit = new[] { "mV", "V" };
        CurrentRange = new[]
        {
            GetCurrentRange0,GetCurrentRange1,GetCurrentRange2,
            GetCurrentRange3,GetCurrentRange4,
            "10A","AUTO","AUTO+"
        };
        CurrentUnit = new string[] { "uA", "mA", "A" };
        ResistanceRnage = new[]
        {
            GetResistanceRnage0,GetResistanceRnage1,GetResistanceRnage2,
            GetResistanceRnage3,GetResistanceRnage4,GetResistanceRnage5,
            "AUTO"
        };
        ResistanceUnit = new[] { "Ω", "KΩ", "MΩ" };
        CapacitanceUnit = new string[] { "nF", "uF", "mF" };
        DiodeUnit = new string[] { "V", "Ω" };
        FrequencyUnit = new[] { "Hz", "KHz", "MHz" };
        TemperatureUnit = new[] { "℃", "℉" };
    }

    /// <summary>
    /// Prepares the voltage request for SetGear. Entering from another gear asks for range 0x06 and
    /// mode 0; pressing again keeps the range and steps the mode.
    /// </summary>
    public void SetGearVoltage()
    {
        SetGearValue = 0x00;
        if (GearValue != 0x00)
        {
            SetGearRange = 0x06;
            SetGearMode = 0;
        }
        else
        {
            SetGearRange = GearRange;
            // Model 0x41 toggles mode 0/1; other models cycle 0→1→2→0. A mode above 2 leaves
            // SetGearMode at its previous value.
            if (DevModel == 0x41)
            {
                SetGearMode = Convert.ToByte(GearMode == 0x00 ? 0x01 : 0x00);
            }
            else
            {
                if (GearMode < 2)
                {
                    SetGearMode = Convert.ToByte(GearMode + 1);
                }
                else if (GearMode == 2)
                {
                    SetGearMode = 0x00;
                }
            }
        }
    }

    /// <summary>
    /// Requests the opposite of the current hold state: 0 becomes 1, and any non-zero value becomes
    /// 0.
    /// </summary>
    public void SetHOLD()
    {
        SetHoldValue = Convert.ToByte(Hold == 0x00 ? 0x01 : 0x00);
    }

    public void SetRel(byte val)
    {
        SetRelValue = val;
    }

    /// <summary>
    /// Same scheme as SetGearVoltage, but entering asks for range 0x07.
    /// </summary>
    public void SetGearCurrent()
    {
        SetGearValue = 0x01;
        if (GearValue != 0x01)
        {
            SetGearRange = 0x07;
            SetGearMode = 0;
        }
        else
        {
            SetGearRange = GearRange;
            if (DevModel == 0x41)
            {
                SetGearMode = Convert.ToByte(GearMode == 0x00 ? 0x01 : 0x00);
            }
            else
            {
                if (GearMode < 2)
                {
                    SetGearMode = Convert.ToByte(GearMode + 1);
                }
                else if (GearMode == 2)
                {
                    SetGearMode = 0x00;
                }
            }
        }
    }

    /// <summary>
    /// Entering restores the remembered resistance mode. Pressing again toggles it between 0 and 1
    /// and stores the result in Rgearmode.
    /// </summary>
    public void SetGearResistance()
    {
        SetGearValue = 0x02;
        if (GearValue != 0x02)
        {
            SetGearRange = 0x06;
            SetGearMode = Rgearmode;
        }
        else
        {
            SetGearRange = GearRange;
            if (Rgearmode == 0x00)
            {
                Rgearmode = 0x01;
                SetGearMode = 0x01;
            }
            else
            {
                Rgearmode = 0x00;
                SetGearMode = 0x00;
            }
        }
    }

    public void SetGearCapacitance()
    {
        SetGearValue = 0x03;
        SetGearMode = 0x00;
        SetGearRange = 0;
    }

    /// <summary>
    /// This and SetGearFT always send range 0. Entering starts at mode 0, and a repeat press
    /// toggles mode 0/1.
    /// </summary>
    public void SetGearDiode()
    {
        SetGearValue = 0x04;
        SetGearRange = 0;
        if (GearValue != 0x04)
        {
            SetGearMode = 0x00;
        }
        else
        {
            if (GearMode == 0x00)
            {
                SetGearMode = 0x01;
            }
            else
            {
                SetGearMode = 0x00;
            }
        }
    }

    public void SetGearFT()
    {
        SetGearValue = 0x05;
        SetGearRange = 0;
        if (GearValue != 0x05)
        {
            SetGearMode = 0x00;
        }
        else
        {
            if (GearMode == 0x00)
            {
                SetGearMode = 0x01;
            }
            else
            {
                SetGearMode = 0x00;
            }
        }
    }

    /// <summary>
    /// Maps a unit byte to its label for the current gear; a unit past the end of the table throws.
    /// Gear 4 ignores the unit, and an unknown gear gives "*".
    /// </summary>
    public string GetUnit(byte unit)
    {
        switch (GearValue)
        {
            case 0x00:
                return VoltageUnit[unit];
            case 0x01:
                return CurrentUnit[unit];
            case 0x02:
                return ResistanceUnit[unit];
            case 0x03:
                return CapacitanceUnit[unit];
            case 0x04:
                return GearMode == 0 ? "V" : "Ω";
            case 0x05:
                return GearMode == 0 ? FrequencyUnit[unit] : TemperatureUnit[unit];
            default:
                return "*";
        }
    }

    public double GetPow(int pow)
    {
        return Math.Pow(10, pow);
    }

    /// <summary>
    /// Format string with pow decimals, e.g. 3 gives "0.000" and 0 gives "0".
    /// </summary>
    public string GetStrFormat(int pow)
    {
        if (pow == 0) return "0";
        string ret = "0.";
        for (int i = 0; i < pow; i++)
        {
            ret += "0";
        }

        return ret;
    }

    /// <summary>
    /// Raw value scaled by 10^power and negated when the sign byte is non-zero, e.g. raw 12345 with
    /// power 3 is 12.345. It does not treat 0xFFFF as overload; callers check that.
    /// </summary>
    public float MainValueR
    {
        get
        {
            // In gear 4, mode 1, main mode 2, the raw value is first offset by 65520, e.g. raw 100
            // becomes 65620 before scaling. The sum is done in int, so it cannot wrap.
            if (GearValue == 0x04 && GearMode == 0x01 && MainValueMode == 0x02)
            {
                return MainValueSign > 0
                    ? Convert.ToSingle(-((MainValue) + 65520) / GetPow(MainValuePower))
                    : Convert.ToSingle(((MainValue) + 65520) / GetPow(MainValuePower));
            }

            return MainValueSign > 0
                ? Convert.ToSingle(-mainValue / GetPow(MainValuePower))
                : Convert.ToSingle(mainValue / GetPow(MainValuePower));
        }
    }

    /// <summary>
    /// True on the voltage gear at 30 V or more: 30000 when the unit is mV, 30 otherwise. Overload
    /// and negative readings never set it.
    /// </summary>
    public bool AlarmImgStr
    {
        get
        {
            if (GearValue == 0x00 && GetUnit(MainValueUnit) == "mV")
            {
                return MainValueR >= 30000f && mainValue != 0xFFFF;
            }

            return GearValue == 0x00 && MainValueR >= 30f && mainValue != 0xFFFF;
        }
    }

    public string MainValueStr
    {
        get
        {
            // This case is checked before the overload test, so here 0xFFFF is shown as a number
            // (65535 + 65520 = 131055 before scaling) rather than OL.
            if (GearValue == 0x04 && GearMode == 0x01 && MainValueMode == 0x02)
            {
                return MainValueSign > 0
                    ? (-((MainValue) + 65520) / GetPow(MainValuePower)).ToString(GetStrFormat(MainValuePower))
                    : (((MainValue) + 65520) / GetPow(MainValuePower)).ToString(GetStrFormat(MainValuePower));
            }

            if (MainValue == 0xFFFF)
            {
                return OL;
            }

            return MainValueSign > 0
                ? (-mainValue / GetPow(MainValuePower)).ToString(GetStrFormat(MainValuePower))
                : (mainValue / GetPow(MainValuePower)).ToString(GetStrFormat(MainValuePower));
        }
    }

    public string MainShowStr
    {
        get
        {
            if (mainValue == 0xFFFF)
            {
                return "0L" + GetUnit(MainValueUnit);
            }

            return MainValueStr + GetUnit(MainValueUnit);
        }
    }

    /// <summary>
    /// On the voltage gear the image name embeds GearMode, so each reported mode needs a matching
    /// dm40b0&lt;mode&gt;.png asset.
    /// </summary>
    public Bitmap Btn0Img
    {
        get
        {
            if (GearValue != 0x00)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b00.png");
            }
            else
            {
                return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40b0{GearMode}.png");
            }
        }
    }

    public Bitmap Btn1Img
    {
        get
        {
            if (GearValue != 0x01)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b10.png");
            }
            else
            {
                return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40b1{GearMode}.png");
            }
        }
    }

    /// <summary>
    /// Follows Rgearmode, not GearValue, so it shows the remembered resistance mode even on other
    /// gears.
    /// </summary>
    public Bitmap Btn2Img
    {
        get
        {
            if (Rgearmode == 1)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b21.png");
            }
            else
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b20.png");
            }
        }
    }
}
