/*
 * Holds the HP15 device state shared between ManageCMD_HP15 and the views: connection flags,
 * thermostat slots, the reflow profile, real-time readings and the status fields decoded from
 * StateInfo and StateInfo2. Setters raise no change notification, so bound views update only when
 * RefreshAllProperties is called. The Min/Max limits switch with TempUnit. The minimum
 * temperatures used when TempUnit is true are the offsets ManageCMD_HP15 adds and subtracts on the
 * reflow payload.
 */
using System;
using System.ComponentModel;

namespace TELTAFEN.BELMEZAProtocol.HP15
{
    public class ParametersHP15 : INotifyPropertyChanged
    {

        /// <summary>
        /// Written by ExecutionRes. It becomes true after any OK result, and false on a send error
        /// or after more than 10 consecutive failures.
        /// </summary>
        public bool BleConn { get; set; }
        /// <summary>
        /// Empty means the name has not been read yet. The polling loop fetches it while BleConn is
        /// true and this stays empty, and ExecutionRes clears it on disconnect.
        /// </summary>
        public string BleName { get; set; } = string.Empty;
        public byte HeartSeq { get; set; }
        public byte ReportTime { get; set; }

        public UInt16 ThermostatT1 { get; set; }

        public UInt16 ThermostatT2 { get; set; }

        public UInt16 ThermostatT3 { get; set; }

        public UInt16 ThermostatT4 { get; set; }

        public UInt16 ThermostatT5 { get; set; }

        /// <summary>
        /// Sent as the one-byte payload of SetPreHeat.
        /// </summary>
        public byte PresetIndex { get; set; }

        /// <summary>
        /// Reflow temperatures are stored with the offsets for the current TempUnit already
        /// applied. SetReflow_HP15 needs each one within its Min/Max pair so that the encoded
        /// difference fits the payload.
        /// </summary>
        public UInt16 HeatingTemperature { get; set; }

        public UInt16 HeatingTime { get; set; }

        public UInt16 HousingTemperature { get; set; }

        public UInt16 HousingTime { get; set; }

        public UInt16 WeldingTemperature { get; set; }

        public UInt16 WeldingTime { get; set; }

        public UInt16 CoolingTemperature { get; set; }

        public UInt16 CoolingTime { get; set; }

        /// <summary>
        /// Assembled low byte first from real-time offsets 0–1, and passed to RecData along with
        /// HeatingPower.
        /// </summary>
        public UInt16 PlatformTemperature { get; set; }

        public byte PowerSupply { get; set; }

        public byte InputVoltage { get; set; }

        public byte NternalResistance { get; set; }

        public byte HeatingPower { get; set; }

        /// <summary>
        /// Raw status words. The int and bool fields below are derived again from them on every
        /// poll, so writing those fields directly is overwritten at the next poll.
        /// </summary>
        public UInt16 StateInfo { get; set; }

        public UInt16 StateInfo2 { get; set; }

        public int ChartSel { get; set; }

        public bool IsRun { get; set; }

        public bool IsPress { get; set; }

        /// <summary>
        /// Taken from StateInfo2 bit 14. It selects which values the Min/Max properties return and
        /// whether reflow temperatures are offset.
        /// </summary>
        public bool TempUnit { get; set; }

        public bool FanState { get; set; }

        public bool PlatformState { get; set; }

        public int HeatTimeMin { get; set; }
        public int HeatTimeSec { get; set; }
        public int InterfaceState { get; set; }
        public int BackflowState { get; set; }
        public int TargetTemp { get; set; }

        /// <summary>
        /// Lower bound: 248 - 72 gives 176 when TempUnit is true, and 120 - 40 gives 80 otherwise.
        /// </summary>
        public double MinT => TempUnit ? 248 - 72 : 120 - 40;

        public double MaxT => TempUnit ? 662 : 350;

        public double MinHeatingTemperature => TempUnit ? 248 : 120;

        public double MaxHeatingTemperature => TempUnit ? 356 : 180;

        /// <summary>
        /// Time limits are constants and are not among the names RefreshAllProperties raises.
        /// </summary>
        public double MinHeatingTime => 60;

        public double MaxHeatingTime => 90;

        public double MinHousingTemperature => TempUnit ? 302 : 150;

        public double MaxHousingTemperature => TempUnit ? 428 : 220;

        public double MinHousingTime => 60;

        public double MaxHousingTime => 120;

        public double MinWeldingTemperature => TempUnit ? 446 : 230;

        public double MaxWeldingTemperature => TempUnit ? 500 : 260;

        public double MinWeldingTime => 30;

        public double MaxWeldingTime => 180;

        public double MinCoolingTemperature => TempUnit ? 122 : 50;

        public double MaxCoolingTemperature => TempUnit ? 176 : 80;

        public double MinCoolingTime => 180;

        public double MaxCoolingTime => 480;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for each listed property, including the computed temperature
        /// limits, so views read every value again after a poll or a TempUnit change. A property
        /// added to the class must also be listed here to refresh.
        /// </summary>
        public void RefreshAllProperties()
        {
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
