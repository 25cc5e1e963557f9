/*
 * Turns one device's ParametersHP20 snapshot into bindable strings, images, visibility flags and
 * button styles, and defines the item type those buttons are made of. Each getter reads the
 * private parameters field afresh and returns a placeholder while it is null. Assigning Parameters
 * announces only that one property, so the owner must then call RefreshAllInfo. That method
 * re-raises every derived property and restyles the buttons through RefreshBtn. The
 * HP20BtnUIDataItem objects in the button collections notify the view themselves whenever
 * RefreshBtn writes their brush or temperature text.
 */
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAUtils;
using DorleDor.BELMEZAProtocol.HP20;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TELTAFEN.ViewModels
{
    public class MainViewModel_HP20 : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with no parameters. Until Parameters is assigned, the getters return placeholders
        /// and RefreshBtn throws.
        /// </summary>
        public MainViewModel_HP20()
        {
 
        }

        private bool isRun = false;

        /// <summary>
        /// Setting IsRun raises nothing; call RefreshBtn afterwards to switch the start/stop
        /// button.
        /// </summary>
        public bool IsRun
        {
            get { return isRun; }
            set { isRun = value; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }



        private ParametersHP20? parameters = null;

        public int ChartSel { get; set; }

        /// <summary>
        /// This list is static and shared by all instances. ChartSel next to it has no change
        /// notification.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<string> ChartSelList { get; } = new()
        {
            "温度+功率","温度","功率"
        };

        public ParametersHP20? Parameters
        {
            get { return parameters; }
            set
            {
                // The ! does not reject null: a null assignment is stored, and the getters fall
                // back to their placeholders.
                parameters = value!;
                OnPropertyChanged(nameof(Parameters));
            }
        }

        //界面状态
        //界面状态图片
        public Bitmap? ImgInterfaceState
        {
            get
            {
                if (parameters == null) return null;
                // Any state outside 0 to 4 reuses the state-0 page image.
                switch (parameters.InterfaceState)
                {
                    case 0: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page0.png");
                    case 1: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page1.png");
                    case 2: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page2.png");
                    case 3: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page3.png");
                    case 4: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page4.png");
                    default: return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15page0.png");
                }
            }
        }

        //散热风扇图标
        public Bitmap? ImgFan
        {
            get
            {
                if (parameters == null) return null;
                // The image name is built by appending the text of FanState after el15wind0, so
                // every FanState value needs a matching asset file.
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/EL15/el15wind0" + parameters.FanState.ToString() + ".png");
            }
        }

        //平台图标
        public Bitmap? ImgPlatformState
        {
            get
            {
                if (parameters == null) return null;
                return parameters.PlatformState ? ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15platform1.png") : ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/HP20/hp15platform0.png");
            }
        }

        //蓝牙图标
        public Bitmap? ImgBleState
        {
            get
            {
                if (parameters == null) return null;
                return parameters.BleConn ? ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble1.png") : ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble0.png");
            }
        }


        //蓝牙信号图标
        public Bitmap? ImgBleRssi
        {
            get
            {
                if (parameters != null)
                {
                    // Which rssi image is chosen depends directly on the value of
                    // NternalResistance.
                    return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/rssi{parameters.NternalResistance}.png");
                }
                return null;
            }
        }


        //供电功率 单位W
        public string PowerSupplyStr
        {
            get
            {
                if (parameters == null) return "0W";
                return parameters.PowerSupply.ToString() + "W";
            }
        }

        //输入电压
        public string InputVoltageStr
        {
            get
            {
                if (parameters == null) return "0.0V";
                // Divides by 10 and keeps one decimal place, so 231 gives "23.1V".
                return (parameters.InputVoltage / 10.0f).ToString("0.0") + "V";
            }
        }

        //加热功率 
        public string HeatingPowerStr
        {
            get
            {
                if (parameters == null) return "0W";
                return parameters.HeatingPower.ToString() + "W";
            }
        }

        //当前功能或者模式
        public string[] HeatingModeStrs = { "T1", "T2", "T3", "T4" };

        public string[] ReflowSolderingInterfaceStrs = { "PH", "SK", "RF", "CL" };

        /// <summary>
        /// Only interface states 1 and 2 produce a label, picked by BackflowState position. State 1
        /// with BackflowState 0 gives "PH", and state 2 with 3 gives "T4". A BackflowState outside
        /// 0 to 3 throws on the array lookup.
        /// </summary>
        public string StateStr
        {
            get
            {
                if (parameters == null) return "";
                if (parameters.InterfaceState == 4) //返修
                {
                    return "";
                }
                if (parameters.InterfaceState == 1) //回流焊
                {
                    return ReflowSolderingInterfaceStrs[parameters.BackflowState];
                }
                if (parameters.InterfaceState == 2) //T英文
                {
                    return HeatingModeStrs[parameters.BackflowState];
                }
                return "";
            }
        }

        //功率比例
        public string PowerRatio
        {
            get
            {
                if (parameters != null)
                {
                    // A zero or negative supply skips the division and reports "0%".
                    if (parameters.PowerSupply > 0.0f)
                    {
                        // Integer division truncates and the result is then capped at 100, so 40 W
                        // of 60 W gives 4000/60 = 66.
                        int ratio = (parameters.HeatingPower * 100) / parameters.PowerSupply;
                        ratio = ratio > 100 ? 100 : ratio;
                        return ratio.ToString() + "%";
                    }
                    return "0%";

                }
                return "0%";
            }
        }


        //功率比例--与上面区别是 没有100%的限制
        public double PowerRatioPro
        {
            get
            {
                if (parameters != null)
                {
                    if (parameters.PowerSupply > 0.0f)
                    {
                        // An unclamped ratio for bindings that need a number, so 90 W on 60 W
                        // gives 1.5.
                        return (double)parameters.HeatingPower / parameters.PowerSupply;
                    }
                    return 0.0f;
                }
                return 0.0f;
            }
        }
        //目标温度
        public string TargetTempStr
        {
            get
            {
                if (parameters == null) return "------";
                // The target temperature appears only on interface states 1, 2 and 4, followed by
                // the unit from TemperatureUnitStr.
                if (parameters.InterfaceState == 1 || parameters.InterfaceState == 2 || parameters.InterfaceState == 4)
                {
                    return parameters.TargetTemp.ToString() + TemperatureUnitStr;
                }
                return "------";
            }
        }

        //设置时间
        public string HeartTimeStr
        {
            get
            {
                if (parameters == null) return "00:00";
                if (parameters.InterfaceState == 1 || parameters.InterfaceState == 2 || parameters.InterfaceState == 4)  //返修
                {
                    // Seconds above 60 are displayed as "OFF". Otherwise both parts are two
                    // digits, so 12 minutes and 0 seconds give "12:00".
                    if (parameters.HeatTimeSec > 60) return "OFF";
                    else return parameters.HeatTimeMin.ToString("00") + ":" + parameters.HeatTimeSec.ToString("00");
                }
                return "00:00";
            }
        }


        //当前温度
        public string PlatformTemperatureStr
        {
            get
            {
                if (parameters == null) return "350";
                return parameters.PlatformTemperature.ToString();
            }
        }

        //温度单位 
        //true=℉;false=℃;
        public string TemperatureUnitStr
        {
            get
            {
                if (parameters != null)
                {
                    // False maps to ℃ and true to ℉, and with no parameters the result is ℉.
                    return parameters.TempUnit == false ? "℃" : "℉";
                }
                return "℉";
            }
        }

        //蓝牙名称
        public string BleName
        {
            get
            {
                if (parameters == null) return "HP20";
                // A null parameters object and a null stored name both show "HP20".
                return parameters.BleName ?? "HP20";
            }
            set
            {
                // Writes go straight into the parameters object. While it is null they are ignored
                // and nothing is raised.
                if (parameters == null) return;
                parameters.BleName = value;
                OnPropertyChanged("BleName");
            }
        }

        //是否显示基础设置
        public bool ShowBasic
        {
            get
            {
                if (parameters == null) return false;
                return parameters.InterfaceState == 2;
            }
        }

        //是否显示返修
        public bool ShowRepair
        {
            get
            {
                if (parameters == null) return false;
                return parameters.InterfaceState == 4;
            }
        }

        //是否显示状态机
        public bool ShowState
        {
            get
            {
                if (parameters == null) return false;
                // ShowState covers interface states 1 and 2, reusing ShowBasic for state 2.
                return ShowBasic || (parameters.InterfaceState == 1);
            }
        }


        //按钮数据
        public ObservableCollection<BtnUIDataItem> BtnDownDataItems { get; } = new()
        {
            new BtnUIDataItem()  //启动
            {
                // These Index values 0 to 3 match list positions. RefreshBtn changes the brush and
                // image of position 0 only.
                Index = 0,
                Img =  ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png")
            },
            new BtnUIDataItem()  //中值
            {
                Index = 1,
                Img =  ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mset.png")
            },
            new BtnUIDataItem()  //保存
            {
                Index = 2,
                Img =  ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/msave.png")
            },
            new BtnUIDataItem()  //删除
            {
                Index = 3,
                Img =  ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mdel.png")
            }
        };

        public ObservableCollection<HP20BtnUIDataItem> BtnDataItems_Basic { get; } = new()
        {
            new HP20BtnUIDataItem()  //T1
            {
                Index = 0,
                Text = "T1"
            },
            new HP20BtnUIDataItem()  //T2
            {
                Index = 1,
                Text = "T2"
            },
            new HP20BtnUIDataItem()  //T3
            {
                Index = 2,
                Text = "T3"
            },
        };

        public ObservableCollection<HP20BtnUIDataItem> BtnDataItems_Repair { get; } = new()
        {
            new HP20BtnUIDataItem()  //Debond
            {
                // These items carry Index 3 to 6, but RefreshBtn reaches them by positions 0 to 3.
                Index = 3,
                Text = "Debond"
            },
            new HP20BtnUIDataItem()  //Delam
            {
                Index = 4,
                Text = "Delam"
            },
            new HP20BtnUIDataItem()  //LAM
            {
                Index = 5,
                Text = "LAM"
            },
            new HP20BtnUIDataItem()  //Reballing
            {
                Index = 6,
                Text = "Reballing"
            },
        };




        /// <summary>
        /// 刷新所有界面相关的信息
        /// </summary>
        public void RefreshAllInfo()
        {
            // The property names here are string literals, so a renamed property must be renamed
            // here as well or its binding goes stale.
            OnPropertyChanged("PlatformTemperatureStr");
            OnPropertyChanged("TemperatureUnitStr");
            OnPropertyChanged("PowerSupplyStr");
            OnPropertyChanged("InputVoltageStr");
            OnPropertyChanged("HeatingPowerStr");
            OnPropertyChanged("StateStr");
            OnPropertyChanged("PowerRatio");
            OnPropertyChanged("PowerRatioPro");
            OnPropertyChanged("TargetTempStr");
            OnPropertyChanged("HeartTimeStr");
            OnPropertyChanged("BleName");
            OnPropertyChanged("ImgInterfaceState");
            OnPropertyChanged("ImgFan");
            OnPropertyChanged("ImgPlatformState");
            OnPropertyChanged("ImgBleState");
            OnPropertyChanged("ImgBleRssi");
            OnPropertyChanged("ShowBasic");
            OnPropertyChanged("ShowRepair");
            OnPropertyChanged("ShowState");
            //修改按钮状态
            RefreshBtn();
        }


        /// <summary>
        /// 刷新按钮信息
        /// </summary>
        public void RefreshBtn()
        {
            //基础设置
            BtnDataItems_Basic[0].BgColor = parameters!.BackflowState == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            // Parameters must be non-null, because the first statement above dereferences it. A
            // button is highlighted when its position equals BackflowState. Its text is the
            // thermostat value plus the unit, so ThermostatT2 of 250 with TempUnit true gives
            // "250℉".
            BtnDataItems_Basic[0].Tem = parameters.ThermostatT1.ToString() + TemperatureUnitStr;

            BtnDataItems_Basic[1].BgColor = parameters.BackflowState == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Basic[1].Tem = parameters.ThermostatT2.ToString() + TemperatureUnitStr;

            BtnDataItems_Basic[2].BgColor = parameters.BackflowState == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Basic[2].Tem = parameters.ThermostatT3.ToString() + TemperatureUnitStr;

            //返修
            BtnDataItems_Repair[0].BgColor = parameters!.BackflowState == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            // The repair group is restyled from the same BackflowState and thermostat values,
            // whichever interface state is active.
            BtnDataItems_Repair[0].Tem = parameters.ThermostatT1.ToString() + TemperatureUnitStr;

            BtnDataItems_Repair[1].BgColor = parameters.BackflowState == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Repair[1].Tem = parameters.ThermostatT2.ToString() + TemperatureUnitStr;

            BtnDataItems_Repair[2].BgColor = parameters.BackflowState == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Repair[2].Tem = parameters.ThermostatT3.ToString() + TemperatureUnitStr;

            BtnDataItems_Repair[3].BgColor = parameters.BackflowState == 3 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDataItems_Repair[3].Tem = parameters.ThermostatT4.ToString() + TemperatureUnitStr;



            // isRun selects the stop image with the selected brush, otherwise the start image with
            // the default brush. The image is fetched again on every refresh.
            BtnDownDataItems[0].BgColor = isRun == true ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            BtnDownDataItems[0].Img = isRun == true ? ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstop.png") : ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png");
        }
    }

    /// <summary>
    /// A bindable button model: the brush, text and temperature label raise PropertyChanged, and
    /// Index does not.
    /// </summary>
    public class HP20BtnUIDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor replaces this initializer value with its own brush before any caller can
        /// read it.
        /// </summary>
        private IBrush bgColor = ColorHelper.BgDefBrush;
        private byte index;
        private string text;
        private string tem = "100℃";
        public event PropertyChangedEventHandler PropertyChanged;

        // 通知属性变化的辅助方法
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public HP20BtnUIDataItem()
        {
            // This is a fresh opaque brush instance, so a first assignment of
            // ColorHelper.BgDefBrush is a different reference and still notifies.
            bgColor = new SolidColorBrush(Color.FromRgb(53, 56, 59), 1.0);
        }

        /// <summary>
        /// 背景刷
        /// </summary>
        public IBrush BgColor
        {
            get => bgColor;
            set
            {
                // IBrush is an interface, so != compares references. Reassigning the same brush
                // instance is silent, while a new brush that looks the same still notifies.
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(nameof(BgColor)); // 通知 BgColor 属性已更改
                }
            }
        }

        /// <summary>
        /// 索引
        /// </summary>
        public byte Index
        {
            get => index;
            set
            {
                // Changes to Index are not announced, so a bound view keeps showing the earlier
                // value.
                index = value;
            }
        }

        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                // Text and Tem notify on every assignment, even when the value has not changed.
                text = value;
                OnPropertyChanged(nameof(Text)); // 通知 Text 属性已更改
            }
        }
        /// <summary>
        /// 温度
        /// </summary>
        public string Tem
        {
            get => tem;
            set
            {
                tem = value;
                OnPropertyChanged(nameof(Tem)); // 通知 Tem 属性已更改
            }
        }
    }
}
