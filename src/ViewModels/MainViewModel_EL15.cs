/*
 * Keeps one ParametersEL15 snapshot of the device state and turns it into the strings, bitmaps,
 * brushes and flags that the display binds to. Readings and settings come from that snapshot.
 * MeasurementMode (1 for basic, 2 for battery) and WorkMode pick the icon, unit and value for each
 * of three parameter slots. Neither setter raises PropertyChanged, so after replacing Parameters
 * or IsRun a caller must call RefreshInfo. RefreshInfo raises one notification per bound property
 * name, then calls RefreshBtn to recolour the button item collections. Those items send their own
 * change events.
 */
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.EL15;
using TELTAFEN.BELMEZAUtils;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DorleDor.BELMEZAUtils;
namespace TELTAFEN.ViewModels
{
    public class MainViewModel_EL15 : INotifyPropertyChanged
    {
        /// <summary>
        /// The snapshot every getter reads. The constructor fills it, so getters can run before any
        /// device data arrives.
        /// </summary>
        private ParametersEL15 parameters;
        private bool isRun;
        /// <summary>
        /// Assigning a new snapshot raises no notification by itself; RefreshInfo must follow for
        /// the view to see the new values.
        /// </summary>
        public ParametersEL15 Parameters
		{
            get
            {
                return parameters; 
            }
            set
            {
                parameters = value;
			}
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Read only by RefreshBtn, which uses it to switch the first bottom button between start
        /// and stop; setting it notifies nothing.
        /// </summary>
        public bool IsRun
        {
            get { return isRun; }
            set
            {
                isRun = value;
            }
        }
        /// <summary>
        /// Formats with five decimals and keeps the first six characters as the large digits. For
        /// example 12.34567 gives "12.34567", which is cut to "12.345". 1.5 gives "1.50000", which
        /// becomes "1.5000".
        /// </summary>
        public string Voltage_M_Str
        {
            get
            {
                string voltStr = parameters.Voltage.ToString(str_format);
                if (voltStr.Length > 6)
                {
                    return voltStr.Substring(0, 6);
                }
                else
                {
                    return voltStr;
                }
            }
        }
		/// <summary>
		/// Returns the seventh character of the same five-decimal string as the small trailing
		/// digit: "12.34567" gives "6" and "1.50000" gives "0". This relies on the formatted string
		/// having at least seven characters.
		/// </summary>
		public string Voltage_S_Str
        {
            get
            {
                return parameters.Voltage.ToString(str_format)[6].ToString();
            }
        }
        /// <summary>
        /// Same split into six large characters as the voltage, applied to Current.
        /// </summary>
        public string Current_M_Str
        {
            get
            {
                string voltStr = parameters.Current.ToString(str_format);
                if (voltStr.Length > 6)
                {
                    return voltStr.Substring(0, 6);
                }
                else
                {
                    return voltStr;
                }
            }
        }
        /// <summary>
        /// Seventh character of the five-decimal current string, shown next to Current_M_Str.
        /// </summary>
        public string Current_S_Str
        {
            get
            {

                return parameters.Current.ToString(str_format)[6].ToString();
            }
		}
        /// <summary>
        /// Same six-character split applied to Power_V.
        /// </summary>
        public string Power_M_Str
        {
            get
            {
                string voltStr = parameters.Power_V.ToString(str_format);
                if (voltStr.Length > 6)
                {
                    return voltStr.Substring(0, 6);
                }
                else
                {
                    return voltStr;
                }
            }
        }
        /// <summary>
        /// Seventh character of the five-decimal Power_V string.
        /// </summary>
        public string Power_S_Str
        {
            get
            {
                return parameters.Power_V.ToString(str_format)[6].ToString();
            }
        }

        /// <summary>
        /// Icon for the first slot. In basic mode WorkMode 0 to 3 picks the current, voltage,
        /// resistance or power icon. In battery mode WorkMode 0 picks capacity and any other value
        /// picks resistance. Any other mode, or a basic WorkMode outside 0 to 3, returns null.
        /// </summary>
        public Bitmap ParImg_Str1
        {
            get
			{
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    if (parameters.WorkMode == 0)
					{

                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15current.png");
                    }
                    else if (parameters.WorkMode == 1)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15v.png");
                    }
                    else if (parameters.WorkMode == 2)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15r.png");
                    }
                    else if (parameters.WorkMode == 3)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15power.png");
                    }
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15batterycapacity.png");
                    }
                    else
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15resistance.png");
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The first slot is highlighted in basic mode and uses the default background otherwise.
        /// </summary>
        public IBrush  ParBg1
        {
            get {
                if(parameters.MeasurementMode == MeasurementModeBasic)
				{
                    return ColorHelper.BgBrush_20;
                }
                return ColorHelper.BgDefBrush;
            } 
        }
        /// <summary>
        /// ViceValue1 holds raw bytes read as a float through BitConverter.ToSingle in machine byte
        /// order. In basic mode the value is rounded to three decimals with unit A, V, Ω or W, so
        /// 2.5 becomes "2.5A" and 0.12345 becomes "0.123V". Battery WorkMode 0 divides by 1000, so
        /// 1234.5 becomes "1.2345Ah". Any other battery WorkMode prints whole milliohms, so 45.6
        /// becomes "46mΩ".
        /// </summary>
        public string ParValStr1
		{
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return Math.Round(BitConverter.ToSingle(parameters.ViceValue1), 3).ToString("0.0##") + "A";
                    }
                    else if (parameters.WorkMode == 1)
                    {
                        return Math.Round(BitConverter.ToSingle(parameters.ViceValue1), 3).ToString("0.0##") + "V";
                    }
                    else if (parameters.WorkMode == 2)
                    {
                        return Math.Round(BitConverter.ToSingle(parameters.ViceValue1), 3).ToString("0.0##") + "Ω";
                    }
                    else if (parameters.WorkMode == 3)
                    {
                        return Math.Round(BitConverter.ToSingle(parameters.ViceValue1), 3).ToString("0.0##") + "W";
                    }
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return (BitConverter.ToSingle(parameters.ViceValue1) / 1000f).ToString("0.0000") + "Ah";
                    }
                    else
                    {
                        return BitConverter.ToSingle(parameters.ViceValue1).ToString("0") + "mΩ";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// Icon for the second slot. In basic mode TimerSwitch chooses temperature (0) or countdown
        /// (anything else). In battery mode WorkMode 0 chooses one discharge-current image and
        /// every other WorkMode the other.
        /// </summary>
        public Bitmap ParImg_Str2
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    if (parameters.TimerSwitch == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15temperature.png");
                    }
                    else
					{
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15countdown.png");
                    }
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15dischargecurrent.png");
                    }
                    else
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15dischargecurrent2.png");
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Highlighted only in battery mode with WorkMode 0; every other combination uses the
        /// default brush.
        /// </summary>
        public IBrush ParBg2
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBattery )
                {
                    if (parameters.WorkMode == 0)
					{ return ColorHelper.BgBrush_20; }
                }
                return ColorHelper.BgDefBrush;
            }
        }
        /// <summary>
        /// The same ViceValue2 bytes are read either as a float or as an Int32, depending on
        /// TimerSwitch and mode. The choice here must match how the bytes were filled. A basic
        /// temperature of 25.456 gives "25.46℃". A countdown of 90 seconds goes through
        /// FormatSecondsToTime. Battery WorkMode 0 turns 5000 into "5.0000Wh", and other battery
        /// WorkModes turn 0.25 into "250mA".
        /// </summary>
        public string ParValStr2
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    if (parameters.TimerSwitch == 0)
                    {
                        return BitConverter.ToSingle(parameters.ViceValue2).ToString("0.00")+$"℃";
                    }
                    else
                    {
                        return Utils.FormatSecondsToTime(BitConverter.ToInt32(parameters.ViceValue2));
                    }
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return (BitConverter.ToSingle(parameters.ViceValue2) / 1000f).ToString("0.0000") + "Wh";
                    }
                    else
                    {
                        return (BitConverter.ToSingle(parameters.ViceValue2) * 1000f).ToString("0") + "mA";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// Basic mode always shows the work-time icon. Battery WorkMode 0 and 1 have icons, and any
        /// other battery WorkMode or unknown mode gives null.
        /// </summary>
        public Bitmap ParImg_Str3
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15worktime.png");
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15dischargetime.png");
                    }
                    else if (parameters.WorkMode == 1)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15dischargecurrent.png");
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// This slot never changes colour, but RefreshInfo still notifies it with the others.
        /// </summary>
        public IBrush ParBg3
        {
            get
            {
                return ColorHelper.BgDefBrush;
            }
        }
        /// <summary>
        /// Basic mode reads ViceValue3 as Int32 seconds. Battery WorkMode 1 reads it as a float in
        /// amperes scaled to mA, so 0.12 becomes "120mA". Every other battery WorkMode falls back
        /// to the seconds reading.
        /// </summary>
        public string ParValStr3
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    return Utils.FormatSecondsToTime(BitConverter.ToInt32(parameters.ViceValue3));
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    if (parameters.WorkMode == 1)
                    {
                        return (BitConverter.ToSingle(parameters.ViceValue3) * 1000f).ToString("0") + "mA";
                    }
                    return Utils.FormatSecondsToTime(BitConverter.ToInt32(parameters.ViceValue3));
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the same two labels as the first two BtnDataItems entries, with a third fallback
        /// label for any other MeasurementMode value.
        /// </summary>
        public string MeasurementModeStr
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {
                    return "基本测量";
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    return "电池测量";
                }
                return "其他";
            }
        }
		/// <summary>
		/// Maps the pair of mode and WorkMode to a short code; any unlisted combination, including
		/// an unknown mode, yields "ERR".
		/// </summary>
		public string WorkModeStr
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic)
                {

                    switch (parameters.WorkMode)
                    {
                        case 0:
                            return "CC";
                        case 1:
                            return "CV";
                        case 2:
                            return "CR";
                        case 3:
                            return "CP";
                        default:
                            return "ERR";
                    }
                }
                else if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    switch (parameters.WorkMode)
                    {
                        case 0:
                            return "CAP";
                        case 1:
                            return "DCR";
                        default:
                            return "ERR";
                    }
                }
                else
                {
                    return "ERR";
                }
                
            }
        }
        /// <summary>
        /// Builds the asset name by appending WindSpeed's decimal text after "el15wind0", so
        /// WindSpeed 2 loads "el15wind02.png".
        /// </summary>
        public Bitmap WindSpeedStr
		{
			get
			{
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15wind0" + parameters.WindSpeed.ToString()  + ".png");

            }
		}
		/// <summary>
		/// "ON " carries a trailing space so all three results are three characters wide. This
		/// differs from RefreshBtn, which writes "ON" without the space and shows "OFF" for every
		/// value other than 1.
		/// </summary>
		public string OutSwitchStr
        {
            get
            {
                switch (parameters.OutSwitch)
                {
                    case 0:
                        return "OFF";
                    case 1:
                        return "ON ";
                    default:
                        return "ERR";
                }
            }
        }
		/// <summary>
		/// Any nonzero LockFlag selects the first DM40 lock image and zero selects the second; the
		/// EL15 view reuses DM40 assets here.
		/// </summary>
		public Bitmap LockFlagStr
        {
            get
            {
                if (parameters.LockFlag != 0)
				{
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40lockscreen0.png");
                }
                else
				{
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40lockscreen1.png");
                }
            }
        }
        public string TimerSwitchStr
        {
            get {  return "ERR"; }
        }
        /// <summary>
        /// Chooses the connected or disconnected Bluetooth icon from bleConn.
        /// </summary>
        public Bitmap ImgBleStateStr
        {
            get
            {
                if (parameters.bleConn)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble1.png");
                }
                else
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble0.png");
                }
            }
        }
        public string BleName
        {
            get { return parameters.BleName; }
		}
        /// <summary>
        /// True for every mode except battery, including 0 and unknown codes, so exactly one of
        /// ShowBasic and ShowBatteryMeasurement is true at a time.
        /// </summary>
        public bool ShowBasic
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBattery)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True only when MeasurementMode equals the battery code.
        /// </summary>
        public bool ShowBatteryMeasurement
        {
            get
            {
                if(parameters.MeasurementMode == MeasurementModeBattery)
                {
                    return true;
                }
                return false;
            }
        }
		/// <summary>
		/// Derived from ShowBasic. RefreshInfo raises no notification for this or the other BgColor
		/// properties below, so changes to them reach the view only through whatever else re-reads
		/// them.
		/// </summary>
		public IBrush BgColor_Basic
        {
            get
            {
                if (ShowBasic)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        /// <summary>
        /// Selected brush whenever ShowBatteryMeasurement is true.
        /// </summary>
        public IBrush BgColor_BatteryMeasurement
        {
            get
            {
                if (ShowBatteryMeasurement)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        /// <summary>
        /// Only OutSwitch 1 counts as on; 0 and any other value use the default brush.
        /// </summary>
        public IBrush BgColor_OutSwitch
        {
            get
            {
                if(parameters.OutSwitch == 1)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        /// <summary>
        /// Selected only when the mode is basic and WorkMode is 0. BgColorCV, BgColorCR and
        /// BgColorCP follow the same rule with WorkMode 1, 2 and 3.
        /// </summary>
        public IBrush BgColorCC
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic && parameters.WorkMode == 0)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        public IBrush BgColorCV
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic && parameters.WorkMode == 1)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        public IBrush BgColorCP
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic && parameters.WorkMode == 3)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        public IBrush BgColorCR
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBasic && parameters.WorkMode == 2)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        /// <summary>
        /// The battery counterparts check mode 2 with WorkMode 0 here and 1 in BgColorDCR, so a
        /// WorkMode value alone never selects a battery button in basic mode.
        /// </summary>
        public IBrush BgColorCAP
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBattery && parameters.WorkMode == 0)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
        public IBrush BgColorDCR
        {
            get
            {
                if (parameters.MeasurementMode == MeasurementModeBattery && parameters.WorkMode == 1)
                {
                    return ColorHelper.BgSelBrush;
                }
                else
                {
                    return ColorHelper.BgDefBrush;
                }
            }
        }
		/// <summary>
		/// Five decimals guarantee enough characters for the six-plus-one split done by the M and S
		/// getters.
		/// </summary>
		private string str_format= "0.00000";
		/// <summary>
		/// Codes compared against MeasurementMode throughout. RefreshBtn compares against literal 1
		/// and 2 instead, so changing these values also needs a matching change there.
		/// </summary>
		private byte MeasurementModeBasic = 1;
        private byte MeasurementModeBattery = 2;

		// 电子负载点击数据
        public ObservableCollection<EL15BtnUIDataItem> BtnDataItems { get; } = new ObservableCollection<EL15BtnUIDataItem>
        {
            new EL15BtnUIDataItem { Index = 0, Text = "基本测量"},
            new EL15BtnUIDataItem { Index = 1, Text = "电池测量"},
            new EL15BtnUIDataItem { Index = 2, Text = "OFF"},
        };
        /// <summary>
        /// RefreshBtn addresses these items by position, so position 0 to 3 must stay CC, CV, CR,
        /// CP to line up with WorkMode 0 to 3. Index continues the numbering started in
        /// BtnDataItems.
        /// </summary>
        public ObservableCollection<EL15BtnUIDataItem> BtnDataItems_Basic { get; } = new ObservableCollection<EL15BtnUIDataItem>
        {
            new EL15BtnUIDataItem { Index = 3, Text = "CC"},
            new EL15BtnUIDataItem { Index = 4, Text = "CV"},
            new EL15BtnUIDataItem { Index = 5, Text = "CR"},
            new EL15BtnUIDataItem { Index = 6, Text = "CP"},
        };
        /// <summary>
        /// Position 0 is CAP and position 1 is DCR, matching battery WorkMode 0 and 1 in
        /// RefreshBtn.
        /// </summary>
        public ObservableCollection<EL15BtnUIDataItem> BtnDataItems_Battery { get; } = new ObservableCollection<EL15BtnUIDataItem>
        {
            new EL15BtnUIDataItem { Index = 7, Text = "CAP"},
            new EL15BtnUIDataItem { Index = 8, Text = "DCR"},
        };
        /// <summary>
        /// Position 0 is the start button whose image and colour RefreshBtn toggles from isRun; the
        /// other three keep the images set here.
        /// </summary>
        public ObservableCollection<BtnUIDataItem> BtnDownDataItems { get; } = new ObservableCollection<BtnUIDataItem>
        {
            new BtnUIDataItem { Index = 0,
                Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png")
            },
            new BtnUIDataItem { Index = 1,
                Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mset.png")
            },
            new BtnUIDataItem { Index = 2,
                Img =  ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/msave.png")
            },
            new BtnUIDataItem { Index = 3,
                Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mdel.png")
			},
        };
		/// <summary>
		/// Starts with an empty snapshot so every getter has an object to read before the first
		/// device update.
		/// </summary>
		public MainViewModel_EL15()
		{
            parameters = new ParametersEL15();
        }
        /// <summary>
        /// Property names are passed as plain strings and must match the property names exactly, or
        /// the view will not re-read them. The button collections are recoloured last through
        /// RefreshBtn.
        /// </summary>
        public void RefreshInfo()
        {
            OnPropertyChanged("Voltage_M_Str");
            OnPropertyChanged("Voltage_S_Str");
            OnPropertyChanged("Current_M_Str");
            OnPropertyChanged("Current_S_Str");
            OnPropertyChanged("Power_M_Str");
            OnPropertyChanged("Power_S_Str");

            OnPropertyChanged("ParImg_Str1");
            OnPropertyChanged("ParBg1");
            OnPropertyChanged("ParValStr1");
            OnPropertyChanged("ParImg_Str2");
            OnPropertyChanged("ParBg2");
            OnPropertyChanged("ParValStr2");
            OnPropertyChanged("ParImg_Str3");
            OnPropertyChanged("ParBg3");
            OnPropertyChanged("ParValStr3");

            OnPropertyChanged("MeasurementModeStr");
            OnPropertyChanged("WorkModeStr");
            OnPropertyChanged("WindSpeedStr");
            OnPropertyChanged("OutSwitchStr");
            OnPropertyChanged("LockFlagStr");
            OnPropertyChanged("TimerSwitchStr");
            OnPropertyChanged("ImgBleStateStr");
            OnPropertyChanged("ShowBatteryMeasurement");
			OnPropertyChanged("ShowBasic");
            OnPropertyChanged("BleName");
            RefreshBtn();
        }
        /// <summary>
        /// Writes brushes and text straight into the item objects, which raise their own
        /// notifications, so this needs no OnPropertyChanged calls.
        /// </summary>
        public void RefreshBtn()
        {
            // Literal 1 and 2 here stand for the basic and battery codes held in the fields above.
            BtnDataItems[0].BgColor = parameters.MeasurementMode == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems[1].BgColor = parameters.MeasurementMode == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems[2].BgColor = parameters.OutSwitch == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems[2].Text = parameters.OutSwitch == 1 ? "ON" : "OFF";

            // Both the basic and battery button sets are coloured from WorkMode whatever the
            // current mode, so WorkMode 1 highlights both CV and DCR.
            BtnDataItems_Basic[0].BgColor = parameters.WorkMode == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Basic[1].BgColor = parameters.WorkMode == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Basic[2].BgColor = parameters.WorkMode == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Basic[3].BgColor = parameters.WorkMode == 3 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;

            BtnDataItems_Battery[0].BgColor = parameters.WorkMode == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Battery[1].BgColor = parameters.WorkMode == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;

            // While isRun is true the first bottom button shows the selected brush and the stop
            // image; otherwise it shows the start image.
            BtnDownDataItems[0].BgColor = isRun ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDownDataItems[0].Img = isRun ? ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstop.png") : ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png");
        }
    }

    /// <summary>
    /// Button model for the mode and work-mode rows. BgColor notifies only when the brush reference
    /// changes, Text notifies on every set, and Index never notifies.
    /// </summary>
    public class EL15BtnUIDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// This initializer is replaced in the constructor by an opaque dark grey brush built from
        /// RGB 53, 56, 59.
        /// </summary>
        private IBrush bgColor = ColorHelper.BgDefBrush;
        private byte index;
        private string text;
        public EL15BtnUIDataItem()
        {
            bgColor = new SolidColorBrush(
                Color.FromRgb(53, 56, 59),
                1.0);

        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public IBrush BgColor
        {
            get => bgColor;
            set
            {
                // On IBrush this compares references, so re-assigning the same shared ColorHelper
                // brush on every refresh raises no event.
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(nameof(BgColor));
                }
            }
        }
        public byte Index
        {
            get => index;
            set { index = value; }
        }
        public string Text
        {
            get => text;
            set
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }
    }
    /// <summary>
    /// Image button model for the bottom row. The constructor sets a default brush and placeholder
    /// image, and the BtnDownDataItems initializers then replace that image.
    /// </summary>
    public class BtnUIDataItem : INotifyPropertyChanged
    {
        private byte index;
        private IBrush bgColor;
        private Bitmap img;
        public BtnUIDataItem()
        {
            this.bgColor = new SolidColorBrush(
                Color.FromRgb(53, 56, 59),
                1.0);
            this.Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b00.png");
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public IBrush BgColor
        {
            get => bgColor;
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(nameof(BgColor));
                }
            }
        }
        public Bitmap Img
        {
            get => img;
            set
            {
                // Compares by reference, so only a different Bitmap object triggers a
                // notification.
                if (img != value)
                {
                    img = value;
                    OnPropertyChanged(nameof(Img));
                }
            }
        }
        public byte Index
        {
            get => index;
            set { index = value; }
        }
    }
}
