/*
 * Drives one HP15 device over a shared command channel. Each Get or Set method sends one command,
 * checks that the reply frame came from this device's connection, and then either decodes the
 * payload into the shared ParametersHP15 or packs a payload from it. StartHeartbeat runs a polling
 * loop that reads real-time data, and also reads BleName while the name is missing. Commands
 * triggered from outside call StopHeart first, so the loop is idle before they send, and call
 * ContinueHeart afterwards. ExecutionRes turns each result into connection state through a counter
 * of consecutive errors. The variants ending in 2 skip the pause because the polling loop itself
 * calls them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.APPConstUtils;
using System.Collections.Concurrent;
using DorleDor.BELMEZAProtocol;
using DorleDor.BELMEZAProtocol.ProtocolConst;
using DorleDor.BELMEZAUtils;
using DorleDor;
using TELTAFEN.BELMEZAProtocol;
using Avalonia.Media;
using ManageCMD = DorleDor.BELMEZAProtocol.ManageCMD;

namespace TELTAFEN.BELMEZAProtocol.HP15
{
    public class ManageCMD_HP15: ManageDevCMD
    {
        /// <summary>
        /// Destroy sets this flag. StartHeartbeat checks it at the top of each pass, so the loop
        /// ends only after its current poll finishes.
        /// </summary>
        private bool DestroyFlag = false;

        /// <summary>
        /// Created once in the constructor and only read afterwards, so views can bind to
        /// Parameters for the object's lifetime. Every decode writes into it, and every set payload
        /// is built from it.
        /// </summary>
        private ParametersHP15 parameters;

        public ParametersHP15 Parameters => parameters;

        /// <summary>
        /// Must be set before any command runs. Every method reads DevConnIndex from it to address
        /// the command and to reject reply frames from another connection. If it is null, the
        /// exception is caught and the method returns APPState_ERROR.
        /// </summary>
        public DevModel devModel { get; set; }

        /// <summary>
        /// Counts consecutive failed results, as kept by ExecutionRes. Above 10 the device is
        /// treated as disconnected, and any OK result resets it to 0.
        /// </summary>
        public int _heartErr = 0;

        /// <summary>
        /// A CancellationToken created with new CancellationToken() can never be cancelled.
        /// </summary>
        private CancellationToken _cts;

        public ManageCMD_HP15(ManageCMD cmd) : base(cmd)
        {
            this.cmd = cmd;
            this.parameters = new ParametersHP15();
            _cts = new CancellationToken();
        }

        /// <summary>
        /// Pauses polling, requests the thermostat values and decodes three 16-bit values from
        /// payload offsets 0, 2 and 4. BitConverter reads them in the machine's byte order. A null
        /// frame or a frame from another connection returns APPState_ERROR before ExecutionRes
        /// runs, so it does not count toward the disconnect counter.
        /// </summary>
        public async Task<APPState> GetThermostat()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();

                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Thermostat_Get, new byte[] { }, 2000);
                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }
                /* 执行返回结果处理 */
                await ExecutionRes(res);

                if (res != APPState.APPState_OK)
                {
                    return res;
                }

                byte[] data = frame.Data;

                parameters.ThermostatT1 = BitConverter.ToUInt16(data, 0);
                parameters.ThermostatT2 = BitConverter.ToUInt16(data, 2);
                parameters.ThermostatT3 = BitConverter.ToUInt16(data, 4);
                
                return APPState.APPState_OK;
            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                // Runs on every exit path, including early returns and caught exceptions, so
                // polling resumes whatever the outcome.
                ContinueHeart();
            }
        }

        //恒温
        public async Task<APPState> GetThermostat2()
        {
            // Sends the same request as GetThermostat but does not pause the heartbeat, because
            // GetRealTimeData calls it from inside the polling loop while taskFlag is true.
            // StopHeart waits for taskFlag to clear, and that happens only after the poll returns.
            // This variant also decodes a fourth value from offsets 6–7.
            try
            {
                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Thermostat_Get, new byte[] { }, 1000);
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
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
        }

        /// <summary>
        /// Builds a three-byte payload: the slot index at offset 0, then the value written by
        /// Utils.ValueToArray from offset 1. It returns the device result without calling
        /// ExecutionRes, so a failed write leaves connection state unchanged.
        /// </summary>
        private async Task<APPState> SetThermostat(byte index, ushort value)
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();
                int ptr = 0;

                byte[] data = new byte[3];

                data[ptr++] = index;

                Utils.ValueToArray(data, value, ref ptr);

                var (res, _) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Thermostat_Set, data, 1000);

                return res;

            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        /// <summary>
        /// Indexes 0 to 4 select slots T1 to T5. Each wrapper sends the value currently held in
        /// parameters, so the caller must set the property first.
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
        /// Sends PresetIndex as a one-byte payload, reading the value from parameters at call time.
        /// </summary>
        public async Task<APPState> SetPreHeat()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();

                byte[] data = new byte[1];

                data[0] = parameters.PresetIndex;

                var (res, _) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Heat, data, 1000);

                return res;
            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }

        }

        /// <summary>
        /// Decodes the ten-byte reflow profile. Offsets 0, 2 and 7 hold one-byte temperatures and
        /// offsets 4–5 a 16-bit welding temperature. Offsets 1, 3 and 6 hold one-byte times and
        /// offsets 8–9 a 16-bit cooling time.
        /// </summary>
        public async Task<APPState> GetReflow_HP15()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();

                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Reflow_Get, new byte[] { }, 1000);

                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }
                /* 执行返回结果处理 */
                await ExecutionRes(res);

                if (res != APPState.APPState_OK)
                {
                    return res;
                }

                byte[] data = frame.Data;


                parameters.HeatingTemperature = data[0];
                // When TempUnit is true, each temperature arrives as an offset above the matching
                // Min…Temperature limit in ParametersHP15. For example, raw 10 gives
                // HeatingTemperature 258.
                if (parameters.TempUnit)
                {
                    parameters.HeatingTemperature += 248;
                }
                parameters.HeatingTime = data[1];
                parameters.HousingTemperature = data[2];
                if (parameters.TempUnit)
                {
                    parameters.HousingTemperature += 302;
                }
                parameters.HousingTime = data[3];
                parameters.WeldingTemperature = BitConverter.ToUInt16(data, 4);
                if (parameters.TempUnit)
                {
                    parameters.WeldingTemperature += 446;
                }
                parameters.WeldingTime = data[6];
                parameters.CoolingTemperature = data[7];
                if (parameters.TempUnit)
                {
                    parameters.CoolingTemperature += 122;
                }
                parameters.CoolingTime = BitConverter.ToUInt16(data, 8);

                return APPState.APPState_OK;

            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }

        }

        /// <summary>
        /// Polling-loop variant of GetReflow_HP15 with no heartbeat pause. GetRealTimeData calls it
        /// before storing the new TempUnit, so the offsets added here follow the TempUnit decoded
        /// by the previous poll.
        /// </summary>
        public async Task<APPState> GetReflow_HP15_2()
        {
            try
            {
                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Reflow_Get, new byte[] { }, 1000);

                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }
                /* 执行返回结果处理 */
                await ExecutionRes(res);

                if (res != APPState.APPState_OK)
                {
                    return res;
                }

                byte[] data = frame.Data;


                parameters.HeatingTemperature = data[0];
                if (parameters.TempUnit)
                {
                    parameters.HeatingTemperature += 248;
                }
                parameters.HeatingTime = data[1];
                parameters.HousingTemperature = data[2];
                if (parameters.TempUnit)
                {
                    parameters.HousingTemperature += 302;
                }
                parameters.HousingTime = data[3];
                parameters.WeldingTemperature = BitConverter.ToUInt16(data, 4);
                if (parameters.TempUnit)
                {
                    parameters.WeldingTemperature += 446;
                }
                parameters.WeldingTime = data[6];
                parameters.CoolingTemperature = data[7];
                if (parameters.TempUnit)
                {
                    parameters.CoolingTemperature += 122;
                }
                parameters.CoolingTime = BitConverter.ToUInt16(data, 8);

                return APPState.APPState_OK;

            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }

        }

        /// <summary>
        /// Encodes the profile in the order GetReflow_HP15 reads it. When TempUnit is true it
        /// subtracts the same offsets, so a get followed by a set sends back the original bytes.
        /// </summary>
        public async Task<APPState> SetReflow_HP15()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();
                byte[] data = new byte[10];

                int ptr = 0;
                if (!parameters.TempUnit)
                {
                    Utils.ValueToArray(data, (byte)parameters.HeatingTemperature, ref ptr);
                }
                else
                {
                    // Convert.ToByte throws OverflowException when the difference falls outside
                    // 0–255. For example, HeatingTemperature 240 gives -8, and the catch returns
                    // APPState_ERROR before anything is sent.
                    Utils.ValueToArray(data, Convert.ToByte(parameters.HeatingTemperature-248), ref ptr);
                }

                // A plain (byte) cast keeps only the low eight bits. The HeatingTime, HousingTime
                // and WeldingTime limits top out at 90, 120 and 180, which fit in a byte.
                Utils.ValueToArray(data, (byte)parameters.HeatingTime, ref ptr);

                if (!parameters.TempUnit)
                {
                    Utils.ValueToArray(data, (byte)parameters.HousingTemperature, ref ptr);
                }
                else
                {
                    Utils.ValueToArray(data, Convert.ToByte(parameters.HousingTemperature - 302), ref ptr);
                }

                Utils.ValueToArray(data, (byte)parameters.HousingTime, ref ptr);
                if (!parameters.TempUnit)
                {
                    Utils.ValueToArray(data, parameters.WeldingTemperature, ref ptr);
                }
                else
                {
                    Utils.ValueToArray(data, Convert.ToUInt16(parameters.WeldingTemperature - 446), ref ptr);
                }
                Utils.ValueToArray(data, (byte)parameters.WeldingTime, ref ptr);
                if (!parameters.TempUnit)
                {
                    Utils.ValueToArray(data, (byte)parameters.CoolingTemperature, ref ptr);
                }
                else
                {
                    Utils.ValueToArray(data, Convert.ToByte(parameters.CoolingTemperature - 122), ref ptr);
                }
                // CoolingTime is written as a 16-bit value because its range reaches 480, which is
                // beyond one byte.
                Utils.ValueToArray(data, parameters.CoolingTime, ref ptr);

                var (res, _) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Reflow_Set, data, 1000);


                return res;

            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        /// <summary>
        /// Pauses polling and reads the name. An empty payload counts as an error, so an empty
        /// BleName keeps meaning the name is still unknown, and StartHeartbeat keeps retrying while
        /// it stays empty.
        /// </summary>
        public async Task<APPState> GetBleName()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();

                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_BleName_Get, new byte[] { }, 1000);

                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }

                /* 执行返回结果处理 */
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
            finally
            {
                ContinueHeart();
            }

        }
        /// <summary>
        /// Unpaused variant of GetBleName, called by StartHeartbeat inside a poll for the same
        /// reason as GetThermostat2.
        /// </summary>
        public async Task<APPState> GetBleName2()
        {
            try
            {
                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_BleName_Get, new byte[] { }, 1000);

                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }

                /* 执行返回结果处理 */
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
        /// <summary>
        /// Packs BleName with Utils.PackStr using a length argument of 20. It returns the device
        /// result without updating connection state.
        /// </summary>
        public async Task<APPState> SetBleName()
        {
            try
            {
                /* 暂停心跳 */
                await StopHeart();

                byte[] data = Utils.PackStr(parameters.BleName, 20);

                var (res, _) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_BleName_Set, data, 1000);


                return res;

            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }
        /// <summary>
        /// 获取实时数据
        /// </summary>
        /// <returns></returns>
        public async Task<APPState> GetRealTimeData()
        {
            try
            {
                // Every pass of StartHeartbeat calls this. Unlike the other getters, a missing or
                // foreign frame still goes through ExecutionRes, so a silent device builds up
                // errors and is eventually marked disconnected.
                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, HP15TCPCommand.Function_Real_Get, new byte[] { }, 1000);

                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    await ExecutionRes(res);
                    return APPState.APPState_ERROR;
                }

                /* 执行返回结果处理 */
                await ExecutionRes(res);

                if (res != APPState.APPState_OK)
                {
                    return res;
                }

                byte[] data = frame.Data;
                // The 16-bit fields are assembled low byte first regardless of the machine's byte
                // order. Offsets 2–5 are single bytes.
                parameters.PlatformTemperature = (UInt16)(data[0] | data[1] << 8);
                parameters.PowerSupply = data[2];
                parameters.InputVoltage = data[3];
                parameters.NternalResistance = data[4];
                parameters.HeatingPower = data[5];
                parameters.StateInfo = (UInt16)(data[6] | data[7] << 8);
                parameters.StateInfo2 = (UInt16)(data[8] | data[9] << 8);
                // Bits 12–14 of StateInfo hold the interface mode. The comparison uses the
                // InterfaceState stored by the previous poll, so settings reload only when the
                // mode changes: a change to 2 rereads the thermostat values, and a change to 1
                // rereads the reflow profile. For example, StateInfo 0x20C8 gives mode 2,
                // BackflowState 0 and TargetTemp 200.
                if (((parameters.StateInfo >> 12) & 0x07) != parameters.InterfaceState)
                {
                    if (((parameters.StateInfo >> 12) & 0x07) == 2)
                    {
                        await GetThermostat2();
                    }
                    if (((parameters.StateInfo >> 12) & 0x07) == 1)
                    {
                        await GetReflow_HP15_2();
                    }
                }
                parameters.InterfaceState = (parameters.StateInfo >> 12) & 0x07;
                parameters.BackflowState = (parameters.StateInfo >> 10) & 0x03;
                parameters.TargetTemp = (parameters.StateInfo) & 0x3FF;

                // In StateInfo2, bit 14 is TempUnit, bit 13 FanState and bit 12 PlatformState.
                // HeatTimeMin is a seven-bit mask over bits 6–12, and HeatTimeSec is bits 0–5,
                // range 0–63.
                parameters.TempUnit = (parameters.StateInfo2 & 0x4000) != 0 ? true : false;
                parameters.FanState = (parameters.StateInfo2 & 0x2000) != 0 ? true : false;
                parameters.PlatformState = (parameters.StateInfo2 & 0x1000) != 0 ? true : false;
                parameters.HeatTimeMin = (parameters.StateInfo2 >> 6) & 0x7F;
                parameters.HeatTimeSec = parameters.StateInfo2 & 0x3f;

                // After each successful decode, listeners receive the platform temperature
                // followed by the heating power. Nothing is raised when the read fails.
                RecData?.Invoke(new List<float>() {parameters.PlatformTemperature, parameters.HeatingPower});

                return APPState.APPState_OK;
            }
            catch (Exception e)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                // Calls ContinueHeart on cmd, not this class's ContinueHeart, so heartFlag here is
                // left as it is.
                cmd.ContinueHeart();
            }

        }

        /// <summary>
        /// Turns every getter's result into connection state. APPState_BLE_Send_Err marks the
        /// device disconnected at once and clears BleName; other failures only add to the count.
        /// OnDisHeart fires only on a connected-to-disconnected change, because BleConn is cleared
        /// right after it. The 11th consecutive failure disconnects, and the first OK after that
        /// calls OnConHeart before the count resets.
        /// </summary>
        public async Task ExecutionRes(APPState res)
        {

            if (res != APPState.APPState_OK)
            {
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
            }
            else
            {
                if (_heartErr > 10)
                {
                    /* 从断开到连接 操作 */
                    await OnConHeart();
                }

                _heartErr = 0;
                parameters.BleConn = true;
                devModel.State = true;
            }
        }

        /// <summary>
        /// Runs until Destroy. While heartFlag is set it idles in 200 ms steps. Otherwise it raises
        /// taskFlag, polls real-time data, fetches the name if connected but unnamed, and then
        /// lowers taskFlag, which is what StopHeart waits on.
        /// </summary>
        public async Task StartHeartbeat()
        {
            _heartErr = 0;
            while (!DestroyFlag)
            {
                if (heartFlag)
                {
                    await Task.Yield();
                    await Task.Delay(200);
                    await Task.Yield();
                   
                }
                else
                {
                    taskFlag = true;


                    await GetRealTimeData();
                    if (parameters.BleName == string.Empty && parameters.BleConn)
                    {
                        await GetBleName2();
                        // After a name fetch, the next poll starts without the 100 ms pause.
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
        }
        /// <summary>
        /// StopHeart sets this to make the polling loop idle, and ContinueHeart clears it.
        /// </summary>
        private bool heartFlag = false;
        /// <summary>
        /// True while the polling loop is inside a poll. StopHeart waits for it to drop.
        /// </summary>
        private bool taskFlag = false;


        /// <summary>
        /// Raises heartFlag, then checks taskFlag every 10 ms and returns once no poll is in
        /// progress, so the caller's command does not overlap a poll. If no loop is running,
        /// taskFlag stays false and it returns after a single 10 ms wait.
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
        /// Runs the base teardown first, then makes the polling loop exit at its next check.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            DestroyFlag = true;
        }

        /// <summary>
        /// Raised by GetRealTimeData with a two-item list: platform temperature, then heating
        /// power.
        /// </summary>
        public event Action<List<float>> RecData;


        /// <summary>
        /// The last frame cmd received for this device's connection index. devModel is read each
        /// time the property is accessed.
        /// </summary>
        private FrameEntity RecEntity => cmd.GetLastReceivedFrame(devModel.DevConnIndex);
    }


}
