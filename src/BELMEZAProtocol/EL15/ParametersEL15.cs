/*
 * Holds the EL15 state shared between ManageCMD_EL15 and the interface. This covers setting bytes
 * and floats the manager serializes into commands, live readings it fills from each real-time
 * frame, connection flags, and chart controls that turn flags and a selection index into image
 * paths and labels. The derived members, such as Mode, the _V readings, ChartStateImage,
 * ImgBleStateStr and ChartSelStr, compute their values on every read. Mode packs SetWorkMode
 * shifted left by 3 with SetMeasurement (2 and 1 give 17), and Convert.ToByte throws once the
 * result exceeds 255.
 */
using Avalonia.Media.TextFormatting;
using TELTAFEN.BELMEZAUtils;

namespace TELTAFEN.BELMEZAProtocol.EL15
{
    public class ParametersEL15
    {

        //图表功能相关的参数
        private bool isRun;

        /// <summary>
        /// Combined with IsRun by ChartStateImage to pick the pressed or released image.
        /// </summary>
        public bool IsPress = false;
        /// <summary>
        /// Five chart labels indexed by ChartSel through ChartSelStr.
        /// </summary>
        public string[] ShowChartStrs = { "电压", "电流", "功率", "电压+电流", "电压+电流+功率" };

        //状态信息相关的参数
        public bool bleConn = true;
        private bool bleState = false;
        private string bleName = string.Empty;
        private byte app_ver = 0xFF;
        private byte boot_ver = 0xFF;
        private byte hw_ver = 0xFF;
        private int chartsel;

        /// <summary>
        /// An empty name means the name is not known; the manager's heartbeat refetches it while
        /// the link is up.
        /// </summary>
        public string BleName { get { return bleName; } set { bleName = value; } }



        //实时数据相关的参数
        byte MeasurementModeBasic = 0x01; // 基本测量模式
        byte MeasurementModeBattery = 0x02; // 测量电池放电电流

        //主副值的数据格式
        string str_format = "0.00000";

        //图表控制部分
        public bool IsRun
        {
            get { return isRun; }
            set
            {
                isRun = value;
            }
        }

        /// <summary>
        /// IsRun chooses stop or start and IsPress chooses the 1 or 0 variant. Example: running and
        /// not pressed gives "PUB/btnstop0.png".
        /// </summary>
        public string ChartStateImage
        {
            get
            {
                if (isRun)
                {
                    if (IsPress)
                    {
                        return "PUB/btnstop1.png";
                    }
                    else
                    {
                        return "PUB/btnstop0.png";
                    }
                }
                else
                {
                    if (IsPress)
                    {
                        return "PUB/btnstart1.png";
                    }
                    else
                    {
                        return "PUB/btnstart0.png";
                    }

                }
            }
        }

        /// <summary>
        /// Changes only the pressed state; IsRun is left as it was.
        /// </summary>
        public void RefreshChartState(bool b)
        {
            this.IsPress = b;
        }


        //状态信息
        public bool BleState
        {
            get
            {
                return bleState;
            }
            set
            {
                if (bleState != value)
                {
                    bleState = value;
                }
            }
        }

        /// <summary>
        /// Chooses between two image names from bleState alone.
        /// </summary>
        public string ImgBleStateStr
        {
            get
            {
                return bleState ? "mainble1.png" : "mainble0.png";
            }
        }

        public int ChartSel
        {
            get
            {
                return chartsel;
            }

            set
            {
                chartsel = value;
            }
        }

        /// <summary>
        /// ChartSel has to be 0 to 4, or reading this throws IndexOutOfRangeException.
        /// </summary>
        public string ChartSelStr
        {
            get { return ShowChartStrs[chartsel]; }
        }


        //设置类的项目
        public byte Mode { get { return Convert.ToByte(SetWorkMode << 3 | SetMeasurement); } }

        /// <summary>
        /// Sent as its 4 float bytes by SetMeasurementPar.
        /// </summary>
        public float MeasurementPar { get; set; } = 0.0f;
        /// <summary>
        /// Sent by SetBatteryDischargeCurrent and overwritten by GetDischargeCurrent with the float
        /// read from the reply.
        /// </summary>
        public float BatteryDischargeCurrent { get; set; } = 0.0f;
        public byte LockClear { get; set; } = 0x00;

        //实时数据类的项目
        public ushort StateFlag
        {
            get
            {
                return stateFlag;
            }
            set
            {
                if (value != stateFlag)
                {
                    stateFlag = value;
                }

            }
        }

        public float Voltage
        {
            get { return voltage; }
            set { voltage = value; }
        }
        public float Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>
        /// Passes the raw value through DecimalHelper.FormatWithSixSignificantDigitsF on each read.
        /// </summary>
        public float Voltage_V
        { get { return DecimalHelper.FormatWithSixSignificantDigitsF(voltage); } }

        public float Current_V
        { get { return DecimalHelper.FormatWithSixSignificantDigitsF(current); } }

        /// <summary>
        /// Multiplies first, then formats. Example: 5.0 and 1.2 give 6.0 before formatting.
        /// </summary>
        public float Power_V
        { get { return DecimalHelper.FormatWithSixSignificantDigitsF(voltage * current); } }

        /// <summary>
        /// Null until the first real-time frame is parsed; it then holds the group taken from
        /// offset 15, and the next two hold the groups from 19 and 23.
        /// </summary>
        public byte[] ViceValue1
        {
            get { return viceValue1; }
            set { viceValue1 = value; }
        }
        public byte[] ViceValue2
        {
            get { return viceValue2; }
            set { viceValue2 = value; }
        }
        public byte[] ViceValue3
        {
            get { return viceValue3; }
            set { viceValue3 = value; }
        }

        /// <summary>
        /// SetWorkMode and SetMeasurement are sent as two bytes by SetMode, measurement first.
        /// </summary>
        public byte SetWorkMode
        {
            get { return setWorkMode; }
            set
            {
                setWorkMode = value;
            }
        }

        public byte SetMeasurement
        {
            get { return setMeasurement; }
            set
            {
                setMeasurement = value;
            }
        }
        public byte SetLockScreen
        {
            get { return setLockScreen; }
            set { setLockScreen = value; }
        }
        public byte SetClear { get; set; } = 0x00;
        public byte SetSwitch { get; set; } = 0x00;

        /// <summary>
        /// These seven live bytes are filled from frame bytes 6 down to 0, in the reverse of their
        /// declaration order.
        /// </summary>
        public byte MeasurementMode
        {
            get { return measurementMode; }
            set { measurementMode = value; }
        }
        public byte WorkMode
        {
            get { return workMode; }
            set { workMode = value; }
        }
        public byte WindSpeed
        {
            get { return windSpeed; }
            set { windSpeed = value; }
        }
        public byte OutSwitch
        {
            get { return outSwitch; }
            set { outSwitch = value; }
        }
        public byte LockFlag
        {
            get { return lockFlag; }
            set { lockFlag = value; }
        }
        public byte TimerSwitch
        {
            get { return timerSwitch; }
            set { timerSwitch = value; }
        }
        public byte AlarmInterface
        {
            get { return alarmInterface; }
            set { alarmInterface = value; }
        }

        private ushort stateFlag;
        private float voltage;
        private float current;
        private byte[] viceValue1;
        private byte[] viceValue2;
        private byte[] viceValue3;


        //设置类的项目
        private byte setWorkMode;
        private byte setMeasurement;
        private byte setLockScreen;


        //实时数据类的项目
        private byte measurementMode;
        private byte workMode;
        private byte windSpeed;
        private byte outSwitch;
        private byte lockFlag;
        private byte timerSwitch;
        private byte alarmInterface;



    }
}
