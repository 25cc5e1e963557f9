/*
 * Holds the latest HP20 state received over Bluetooth as plain auto-properties for data binding,
 * together with the allowed setting range for each process stage. None of the setters raises a
 * change event, so a caller writes any number of fields and then calls RefreshAllProperties once
 * to push them all to bound views in a single pass. The Min/Max temperature bounds are computed
 * from TempUnit on every read: they give Celsius limits when the flag is false and the same limits
 * converted to Fahrenheit when it is true.
 */
using System.ComponentModel;

namespace DorleDor.BELMEZAProtocol.HP20
{
    /// <summary>
    /// HP20 蓝牙参数数据类
    /// </summary>
    public class ParametersHP20 : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a binding subscribes; within this class only OnPropertyChanged raises
        /// it, and only RefreshAllProperties calls that.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising with no subscribers a no-op instead of a
            // NullReferenceException.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 连接状态
        public bool BleConn { get; set; }

        // 蓝牙名称
        public string BleName { get; set; } = string.Empty;

        // 心跳序列
        public byte HeartSeq { get; set; }

        // 屏幕更新时间
        public byte ReportTime { get; set; }

        // 热偶温度
        public ushort ThermostatT1 { get; set; }
        /// <summary>
        /// The five thermocouple readings share the ushort range 0–65535, and each is announced
        /// separately during a refresh.
        /// </summary>
        public ushort ThermostatT2 { get; set; }
        public ushort ThermostatT3 { get; set; }
        public ushort ThermostatT4 { get; set; }
        public ushort ThermostatT5 { get; set; }

        // 预设位
        public byte PresetIndex { get; set; }

        // 加热温度
        public ushort HeatingTemperature { get; set; }
        /// <summary>
        /// Each Fahrenheit bound is the Celsius one passed through F = C × 9/5 + 32; for example,
        /// 120 → 216 + 32 = 248 and 150 → 302. Because these read TempUnit live, flipping the unit
        /// changes them immediately, but bindings only learn of it after a refresh.
        /// </summary>
        public double MinHeatingTemperature => TempUnit ? 248 : 120;
        public double MaxHeatingTemperature => TempUnit ? 302 : 150;
        public ushort HeatingTime { get; set; }
        /// <summary>
        /// Time bounds are constants that do not depend on TempUnit, and RefreshAllProperties does
        /// not raise them because they never change.
        /// </summary>
        public double MinHeatingTime => 60;
        public double MaxHeatingTime => 300;

        // 壳温热量
        public ushort HousingTemperature { get; set; }
        /// <summary>
        /// The housing range starts where the heating range ends (150 ℃ / 302 ℉), and welding in
        /// turn starts at the housing maximum of 230 ℃ / 446 ℉. The stage ranges therefore climb
        /// upward and share only their edge values.
        /// </summary>
        public double MinHousingTemperature => TempUnit ? 302 : 150;
        public double MaxHousingTemperature => TempUnit ? 446 : 230;
        public ushort HousingTime { get; set; }
        public double MinHousingTime => 30;
        public double MaxHousingTime => 300;

        // 焊接温度
        public ushort WeldingTemperature { get; set; }
        /// <summary>
        /// The welding maximum of 300 ℃ converts to 300 × 9/5 + 32 = 572 ℉, the highest of the
        /// stage bounds.
        /// </summary>
        public double MinWeldingTemperature => TempUnit ? 446 : 230;
        public double MaxWeldingTemperature => TempUnit ? 572 : 300;
        public ushort WeldingTime { get; set; }
        public double MinWeldingTime => 30;
        public double MaxWeldingTime => 300;

        // 冷却温度
        public ushort CoolingTemperature { get; set; }
        /// <summary>
        /// The cooling range of 50–80 ℃ maps to 122–176 ℉ (50 × 9/5 + 32 = 122). Its time window of
        /// 300–480 starts where the other stages' windows end.
        /// </summary>
        public double MinCoolingTemperature => TempUnit ? 122 : 50;
        public double MaxCoolingTemperature => TempUnit ? 176 : 80;
        public ushort CoolingTime { get; set; }
        public double MinCoolingTime => 300;
        public double MaxCoolingTime => 480;

        // 目标温度调节范围与当前真实温度
        public int TargetTemp { get; set; }
        /// <summary>
        /// TargetTemp is an int while the measured PlatformTemperature is a ushort. MinT and MaxT
        /// give the adjustment range of 40–350 ℃, or 104–662 ℉ (350 × 9/5 + 32 = 662).
        /// </summary>
        public ushort PlatformTemperature { get; set; }
        public double MinT => TempUnit ? 104 : 40;
        public double MaxT => TempUnit ? 662 : 350;

        // 基础控制数据
        public byte PowerSupply { get; set; }
        /// <summary>
        /// InputVoltage is the only signed 16-bit field here, so it can carry negative values; the
        /// byte and ushort fields around it cover 0–255 and 0–65535.
        /// </summary>
        public short InputVoltage { get; set; }
        public byte NternalResistance { get; set; }
        public byte HeatingPower { get; set; }
        public ushort StateInfo { get; set; }
        public ushort StateInfo2 { get; set; }
        public int ChartSel { get; set; }

        // 运行、下压、温度单位状态
        public bool IsRun { get; set; }
        public bool IsPress { get; set; }
        /// <summary>
        /// This flag should be set before any Min/Max temperature bound is read, because each of
        /// them branches on it.
        /// </summary>
        public bool TempUnit { get; set; }   // false: ℃, true: ℉

        // 风扇/平台状态
        public byte FanState { get; set; }
        public bool PlatformState { get; set; }

        // 核心时间属性
        public int HeatTimeMin { get; set; }
        public int HeatTimeSec { get; set; }
        public int InterfaceState { get; set; }
        public int BackflowState { get; set; }

        // 方法：触发所有属性通知
        public void RefreshAllProperties()
        {
            // Raises one event per listed name, in this order. A subscriber therefore sees
            // TempUnit announced a few calls before the bounds that depend on it.
            OnPropertyChanged(nameof(BleConn));
            OnPropertyChanged(nameof(BleName));
            OnPropertyChanged(nameof(HeartSeq));
            OnPropertyChanged(nameof(ReportTime));
            OnPropertyChanged(nameof(ThermostatT1));
            OnPropertyChanged(nameof(ThermostatT2));
            OnPropertyChanged(nameof(ThermostatT3));
            OnPropertyChanged(nameof(ThermostatT4));
            OnPropertyChanged(nameof(ThermostatT5));
            OnPropertyChanged(nameof(PresetIndex));
            OnPropertyChanged(nameof(HeatingTemperature));
            OnPropertyChanged(nameof(HeatingTime));
            OnPropertyChanged(nameof(HousingTemperature));
            OnPropertyChanged(nameof(HousingTime));
            OnPropertyChanged(nameof(WeldingTemperature));
            OnPropertyChanged(nameof(WeldingTime));
            OnPropertyChanged(nameof(CoolingTemperature));
            OnPropertyChanged(nameof(CoolingTime));
            OnPropertyChanged(nameof(PlatformTemperature));
            OnPropertyChanged(nameof(PowerSupply));
            OnPropertyChanged(nameof(InputVoltage));
            OnPropertyChanged(nameof(NternalResistance));
            OnPropertyChanged(nameof(HeatingPower));
            OnPropertyChanged(nameof(StateInfo));
            OnPropertyChanged(nameof(StateInfo2));
            OnPropertyChanged(nameof(ChartSel));
            OnPropertyChanged(nameof(IsRun));
            OnPropertyChanged(nameof(IsPress));
            OnPropertyChanged(nameof(TempUnit));
            // The computed bounds are announced here alongside their source data because, having
            // no setters, nothing else tells bindings that a TempUnit change moved them.
            OnPropertyChanged(nameof(MinT));
            OnPropertyChanged(nameof(MaxT));
            OnPropertyChanged(nameof(MinHeatingTemperature));
            OnPropertyChanged(nameof(MaxHeatingTemperature));
            OnPropertyChanged(nameof(MinHousingTemperature));
            OnPropertyChanged(nameof(MaxHousingTemperature));
            OnPropertyChanged(nameof(MinWeldingTemperature));
            OnPropertyChanged(nameof(MaxWeldingTemperature));
            OnPropertyChanged(nameof(MinCoolingTemperature));
            OnPropertyChanged(nameof(MaxCoolingTemperature));
            OnPropertyChanged(nameof(FanState));
            OnPropertyChanged(nameof(PlatformState));
            OnPropertyChanged(nameof(HeatTimeMin));
            OnPropertyChanged(nameof(HeatTimeSec));
            OnPropertyChanged(nameof(InterfaceState));
            OnPropertyChanged(nameof(BackflowState));
            OnPropertyChanged(nameof(TargetTemp));
        }




      

    }



}
