/*
 * Drives an HP20 device over a shared ManageCMD connection. A heartbeat loop polls real-time
 * readings, decodes packed status bits into ParametersHP20 and raises RecData, while get/set
 * methods exchange thermostat presets, the reflow profile, the heat selection and the BLE name.
 * Foreground commands pause the loop with StopHeart, which sets heartFlag and waits for taskFlag
 * to clear, and resume it with ContinueHeart in a finally block. Reply states from the get and
 * poll methods pass through ExecutionRes, which counts consecutive failures and switches the
 * connection state in parameters and devModel. devModel must be assigned before any command is
 * sent.
 */
using TELTAFEN.APPConstUtils;
using DorleDor;
using DorleDor.BELMEZAProtocol;
using DorleDor.BELMEZAProtocol.HP20;
using DorleDor.BELMEZAProtocol.ProtocolConst;
using DorleDor.BELMEZAUtils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTAFEN.BELMEZAProtocol.HP20;

public class ManageCMD_HP20 : ManageDevCMD
{
    /// <summary>
    /// Set by Destroy; the StartHeartbeat loop stops at its next top-of-loop check.
    /// </summary>
    private bool DestroyFlag;

    private ParametersHP20 parameters;

    /// <summary>
    /// Consecutive failure count kept by ExecutionRes; above 10 the device is treated as
    /// disconnected, and any success resets it to 0.
    /// </summary>
    public int _heartErr;

    public DevModel devModel { get; set; }

    /// <summary>
    /// Raised after each decoded poll with two values: platform temperature first, then heating
    /// power.
    /// </summary>
    public event Action<List<float>> RecData;

    private CancellationToken _cts;

    /// <summary>
    /// While true, StartHeartbeat idles in 200 ms steps instead of polling; StopHeart sets it and
    /// ContinueHeart clears it.
    /// </summary>
    private bool heartFlag;

    /// <summary>
    /// True while the loop is inside a poll; StopHeart waits on it so a foreground command does not
    /// start mid-poll on the same connection.
    /// </summary>
    private bool taskFlag;

    private FrameEntity? RecEntity => cmd.GetLastReceivedFrame(devModel.DevConnIndex);

    public ParametersHP20 Parameters => parameters;

    public ManageCMD_HP20(ManageCMD cmd)
        : base(cmd)
    {
        this.cmd = cmd;
        parameters = new ParametersHP20();
        _cts = default;
    }

    /// <summary>
    /// Pauses the heartbeat and reads four 16-bit presets from frame.Data at offsets 0, 2, 4 and 6
    /// with BitConverter, in the host's byte order. A reply shorter than 8 bytes makes BitConverter
    /// throw, which the catch turns into APPState_ERROR; finally resumes the heartbeat on every
    /// path.
    /// </summary>
    public async Task<APPState> GetThermostat()
    {
        try
        {
            await StopHeart();
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Thermostat_Get, new byte[0], 1000);
            // A missing reply, or one tagged with another device index, is rejected before
            // ExecutionRes, so it does not count toward _heartErr.
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            byte[] data = frame.Data;
            parameters.ThermostatT1 = BitConverter.ToUInt16(data, 0);
            parameters.ThermostatT2 = BitConverter.ToUInt16(data, 2);
            parameters.ThermostatT3 = BitConverter.ToUInt16(data, 4);
            parameters.ThermostatT4 = BitConverter.ToUInt16(data, 6);
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    /// <summary>
    /// Same as GetThermostat but without StopHeart/ContinueHeart, because GetRealTimeData calls it
    /// from inside a heartbeat poll while taskFlag is true; StopHeart there would wait on the very
    /// loop that is awaiting it.
    /// </summary>
    public async Task<APPState> GetThermostat2()
    {
        try
        {
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Thermostat_Get, new byte[0], 1000);
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            byte[] data = frame.Data;
            parameters.ThermostatT1 = BitConverter.ToUInt16(data, 0);
            parameters.ThermostatT2 = BitConverter.ToUInt16(data, 2);
            parameters.ThermostatT3 = BitConverter.ToUInt16(data, 4);
            parameters.ThermostatT4 = BitConverter.ToUInt16(data, 6);
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
    }

    /// <summary>
    /// Payload is three bytes: the preset index (0-4 for T1-T5) followed by the value written by
    /// Utils.ValueToArray. Only the reply state is returned; it does not go through ExecutionRes,
    /// so a failed set leaves _heartErr unchanged.
    /// </summary>
    private async Task<APPState> SetThermostat(byte index, ushort value)
    {
        try
        {
            await StopHeart();
            byte[] data = new byte[3];
            int pIndex = 0;
            data[pIndex++] = index;
            Utils.ValueToArray(data, value, ref pIndex);
            return (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Thermostat_Set, data, 1000)).Item1;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    /// <summary>
    /// Each wrapper sends the value currently held in parameters, so the caller sets that field
    /// first.
    /// </summary>
    public Task<APPState> SetThermostatT1()
    {
        return SetThermostat(0, parameters.ThermostatT1);
    }

    public Task<APPState> SetThermostatT2()
    {
        return SetThermostat(1, parameters.ThermostatT2);
    }

    public Task<APPState> SetThermostatT3()
    {
        return SetThermostat(2, parameters.ThermostatT3);
    }

    public Task<APPState> SetThermostatT4()
    {
        return SetThermostat(3, parameters.ThermostatT4);
    }

    public Task<APPState> SetThermostatT5()
    {
        return SetThermostat(4, parameters.ThermostatT5);
    }

    /// <summary>
    /// Sends parameters.PresetIndex as the one-byte payload of the heat command, with the heartbeat
    /// paused.
    /// </summary>
    public async Task<APPState> SetPreHeat()
    {
        try
        {
            await StopHeart();
            byte[] data = new byte[1];
            data[0] = parameters.PresetIndex;
            return (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Heat, data, 1000)).Item1;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    /// <summary>
    /// The reply is read as eight 16-bit fields, a temperature and time pair per stage, and must
    /// hold at least 16 bytes or the catch returns APPState_ERROR.
    /// </summary>
    public async Task<APPState> GetReflow_HP20()
    {
        try
        {
            await StopHeart();
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Reflow_Get, new byte[0], 1000);
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            byte[] data = frame.Data;
            parameters.HeatingTemperature = BitConverter.ToUInt16(data, 0);
            parameters.HeatingTime = BitConverter.ToUInt16(data, 2);
            parameters.HousingTemperature = BitConverter.ToUInt16(data, 4);
            parameters.HousingTime = BitConverter.ToUInt16(data, 6);
            parameters.WeldingTemperature = BitConverter.ToUInt16(data, 8);
            parameters.WeldingTime = BitConverter.ToUInt16(data, 10);
            parameters.CoolingTemperature = BitConverter.ToUInt16(data, 12);
            parameters.CoolingTime = BitConverter.ToUInt16(data, 14);
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    public async Task<APPState> SetReflow_HP20()
    {
        try
        {
            await StopHeart();
            // Sixteen bytes match the eight two-byte fields GetReflow_HP20 reads, and the values
            // are written in the same order it reads them.
            byte[] data = new byte[16];
            int pIndex = 0;
            Utils.ValueToArray(data, parameters.HeatingTemperature, ref pIndex);
            Utils.ValueToArray(data, parameters.HeatingTime, ref pIndex);
            Utils.ValueToArray(data, parameters.HousingTemperature, ref pIndex);
            Utils.ValueToArray(data, parameters.HousingTime, ref pIndex);
            Utils.ValueToArray(data, parameters.WeldingTemperature, ref pIndex);
            Utils.ValueToArray(data, parameters.WeldingTime, ref pIndex);
            Utils.ValueToArray(data, parameters.CoolingTemperature, ref pIndex);
            Utils.ValueToArray(data, parameters.CoolingTime, ref pIndex);
            return (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Reflow_Set, data, 1000)).Item1;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    public async Task<APPState> GetBleName()
    {
        try
        {
            await StopHeart();
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_BleName_Get, new byte[0], 1000);
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            // An empty name reply returns APPState_ERROR, but ExecutionRes has already recorded
            // success, so the connection stays up and BleName keeps its previous value.
            if (frame.Data == null || frame.Data.Length == 0)
            {
                return APPState.APPState_ERROR;
            }
            parameters.BleName = Utils.ByteArrayToString(frame.Data);
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    /// <summary>
    /// Variant without pausing, for the same reason as GetThermostat2; StartHeartbeat calls it from
    /// within the loop when the name is empty.
    /// </summary>
    public async Task<APPState> GetBleName2()
    {
        try
        {
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_BleName_Get, new byte[0], 1000);
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            if (frame.Data == null || frame.Data.Length == 0)
            {
                return APPState.APPState_ERROR;
            }
            parameters.BleName = Utils.ByteArrayToString(frame.Data);
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
    }

    public async Task<APPState> SetBleName()
    {
        try
        {
            await StopHeart();
            // The name is packed through Utils.PackStr with a length argument of 20.
            byte[] data = Utils.PackStr(parameters.BleName, 20);
            return (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_BleName_Set, data, 1000)).Item1;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            ContinueHeart();
        }
    }

    /// <summary>
    /// One heartbeat poll. Unlike the get methods, it calls ExecutionRes even when no matching
    /// frame arrives, so silent timeouts build up in _heartErr and eventually mark the device
    /// disconnected.
    /// </summary>
    public async Task<APPState> GetRealTimeData()
    {
        try
        {
            var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP20TCPCommand.Function_Real_Get, new byte[0], 1000);
            if (frame == null || frame.DevIndex != devModel.DevConnIndex)
            {
                await ExecutionRes(res);
                return APPState.APPState_ERROR;
            }
            await ExecutionRes(res);
            if (res != APPState.APPState_OK)
            {
                return res;
            }
            byte[] data = frame.Data;
            // Multi-byte fields are little-endian and assembled by hand, so the bytes 0x2C, 0x01
            // give 0x012C = 300. The reply must hold at least 11 bytes, or the indexing throws and
            // the catch returns APPState_ERROR.
            parameters.PlatformTemperature = (ushort)(data[0] | (data[1] << 8));
            parameters.PowerSupply = data[2];
            // The cast to short makes the voltage signed, so the bytes 0xFF, 0xFF read as -1.
            parameters.InputVoltage = (short)(data[3] | (data[4] << 8));
            parameters.NternalResistance = data[5];
            parameters.HeatingPower = data[6];
            parameters.StateInfo = (ushort)(data[7] | (data[8] << 8));
            parameters.StateInfo2 = (ushort)(data[9] | (data[10] << 8));
            // Compares the new bits 12-14 with the previous InterfaceState before it is
            // overwritten, so presets are refetched only when that state changes.
            if ((parameters.StateInfo >> 12 & 7) != parameters.InterfaceState)
            {
                await GetThermostat2();
            }
            // StateInfo layout: bits 12-14 hold the interface state, bits 10-11 the backflow state
            // and bits 0-9 the target (0-1023). For example, 0x2C96 gives interface 2, backflow 3
            // and target 150.
            parameters.InterfaceState = parameters.StateInfo >> 12 & 7;
            parameters.BackflowState = parameters.StateInfo >> 10 & 3;
            parameters.TargetTemp = parameters.StateInfo & 0x3FF;
            // StateInfo2 layout: bit 14 is the unit, bit 13 the fan and bit 12 the platform.
            // Minutes take seven bits starting at bit 6, and seconds take the low six bits (0-63).
            parameters.TempUnit = (parameters.StateInfo2 & 0x4000) != 0;
            parameters.FanState = (byte)((parameters.StateInfo2 >> 13) & 1);
            parameters.PlatformState = (parameters.StateInfo2 & 0x1000) != 0;
            parameters.HeatTimeMin = parameters.StateInfo2 >> 6 & 0x7F;
            parameters.HeatTimeSec = parameters.StateInfo2 & 0x3F;
            this.RecData?.Invoke(new List<float>
            {
                parameters.PlatformTemperature,
                parameters.HeatingPower
            });
            return APPState.APPState_OK;
        }
        catch (Exception)
        {
            return APPState.APPState_ERROR;
        }
        finally
        {
            // Resumes through the shared cmd object rather than this class's ContinueHeart, so
            // this instance's heartFlag is left as it is.
            cmd.ContinueHeart();
        }
    }

    public async Task ExecutionRes(APPState res)
    {
        if (res != APPState.APPState_OK)
        {
            // A BLE send error drops the connection at once. OnDisHeart fires only if BleConn was
            // still true, so it runs once per drop. Clearing BleName makes the heartbeat refetch
            // the name once the connection is back.
            if (res == APPState.APPState_BLE_Send_Err)
            {
                if (parameters.BleConn)
                {
                    await OnDisHeart();
                }
                parameters.BleConn = false;
                devModel.State = false;
                parameters.BleName = string.Empty;
                _heartErr++;
            }
            else
            {
                _heartErr++;
            }
            // Other failures drop the connection only after more than 10 in a row, that is on the
            // 11th. BleConn is already false on later failures, so OnDisHeart is not repeated.
            if (_heartErr > 10)
            {
                if (parameters.BleConn)
                {
                    await OnDisHeart();
                }
                parameters.BleConn = false;
                devModel.State = false;
                parameters.BleName = string.Empty;
            }
            return;
        }
        // A success after a drop, with the counter above 10, fires OnConHeart before the counter
        // is reset.
        if (_heartErr > 10)
        {
            await OnConHeart();
        }
        _heartErr = 0;
        parameters.BleConn = true;
        devModel.State = true;
    }

    /// <summary>
    /// Runs until Destroy. Each pass polls real-time data with taskFlag set, then waits 100 ms;
    /// when the device is connected but has no name yet, it fetches the name instead of waiting.
    /// </summary>
    public async Task StartHeartbeat()
    {
        _heartErr = 0;
        while (!DestroyFlag)
        {
            // While a foreground command holds the pause, check again every 200 ms without
            // touching the connection.
            if (heartFlag)
            {
                await Task.Yield();
                await Task.Delay(200);
                await Task.Yield();
                continue;
            }
            taskFlag = true;
            await GetRealTimeData();
            if (parameters.BleName == string.Empty && parameters.BleConn)
            {
                await GetBleName2();
                taskFlag = false;
            }
            else
            {
                taskFlag = false;
                await Task.Delay(100);
                await Task.Yield();
            }
        }
    }

    /// <summary>
    /// Sets heartFlag first so the loop starts no new poll, then waits in 10 ms steps, at least
    /// one, until any poll in progress clears taskFlag. It must not be called from inside the
    /// loop's own poll, where taskFlag stays true. Returns true on every path.
    /// </summary>
    private async Task<bool> StopHeart()
    {
        heartFlag = true;
        do
        {
            await Task.Delay(10);
        }
        while (taskFlag);
        return true;
    }

    private void ContinueHeart()
    {
        heartFlag = false;
    }

    /// <summary>
    /// The loop checks DestroyFlag only at the top of each pass, so a poll already in progress
    /// finishes first.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        DestroyFlag = true;
    }
}
