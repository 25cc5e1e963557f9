/*
 * Drives an EL15 device over a shared command channel. Set and Get methods pause the heartbeat
 * with StopHeart, send a payload built from ParametersEL15 through cmd.SendCMDWaitResultWithFrame,
 * and resume in a finally block. StartHeartbeat polls GetRealTimeData on each pass; it unpacks
 * mode bytes, two floats and three 4-byte groups into parameters and raises RecData with voltage
 * and current. ExecutionRes counts consecutive failures and switches the connection state, and the
 * loop refetches a cleared BLE name with GetBleName2. _devModel must be set before any command.
 */
using TELTAFEN.BELMEZAUtils;
using DorleDor.BELMEZAProtocol;
using DorleDor.BELMEZAUtils;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.ProtocolConst;

namespace TELTAFEN.BELMEZAProtocol.EL15
{
    public class ManageCMD_EL15 : ManageDevCMD
    {
        //关闭所有的任务（定制化）
        private bool DestroyFlag = false;

        /// <summary>
        /// Created in the constructor and exposed through Parameters. It holds the values sent by
        /// the Set methods and the readings filled by GetRealTimeData.
        /// </summary>
        private ParametersEL15 parameters;

        /// <summary>
        /// 心跳异常计数器
        /// </summary>
        private int _heartErr = 0;

        /// <summary>
        /// 临时取消心跳异常包的控制暂时性
        /// </summary>
        private CancellationToken _cts = new CancellationToken();

        /// <summary>
        /// True while a command has paused polling; the loop then sleeps 200 per pass.
        /// </summary>
        private bool heartFlag = false;

        /// <summary>
        /// True during a heartbeat poll; StopHeart waits until it is false.
        /// </summary>
        private bool taskFlag = false;



        private DevModel _devModel;

        /// <summary>
        /// Supplies DevConnIndex for every send and receives Name and State. It has to be assigned
        /// before use.
        /// </summary>
        public DevModel devModel { get { return _devModel; } set { _devModel = value; } }

        /// <summary>
        /// 这里只需要前台的控件需要更新的信息，像是连接状态，电池电量等信息目前使用Neb的通知获取通知自动更新。
        /// 后台这里只需要将接收到的信息定向发送到前台就行
        /// 前台要保留一个变量用来存储最新的值
        /// </summary>
        public event Action<List<float>> RecData;


        public Func<Task> OnAlarmEvent;

        /// <summary>
        /// Reads the last frame the shared cmd recorded for this device index on every access;
        /// nothing is cached here.
        /// </summary>
        private FrameEntity? RecEntity
        {
            get
            {
                return cmd.GetLastReceivedFrame(_devModel.DevConnIndex);
            }
        }

        public ManageCMD_EL15(ManageCMD cmd) : base(cmd)
        {
            this.cmd = cmd;
            //字段赋值
            parameters = new ParametersEL15();
            _cts = new CancellationToken();
        }

        public ParametersEL15 Parameters { get => parameters; }

        /// <summary>
        /// 获取设备蓝牙名称
        /// </summary>
        /// <returns>
        /// 命令回调的结果
        /// </returns>
        public async Task<APPState> GetBleName()
        {
            try
            {
                await StopHeart();
                // The finally block resumes polling on every exit path.
                var (state, Responscmd) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_BleName_Get, new byte[] { }, 2000);

                if (state != APPState.APPState_OK)
                {
                    return state;
                }
                // An OK state without a frame is treated as an error, not as success.
                if (Responscmd == null)
                {
                    return APPState.APPState_ERROR;
                }
                //对回调数据解析并保存
                if (Responscmd.DataLenght == 0)
                {
                    return APPState.APPState_ERROR;
                }
                parameters.BleName = Utils.ByteArrayToString(Responscmd.Data);
                _devModel.Name = parameters.BleName;
                return APPState.APPState_OK;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        /// <summary>
        /// Skips StopHeart because the heartbeat loop calls it while taskFlag is true, and
        /// StopHeart would then wait on a flag only that loop clears.
        /// </summary>
        public async Task<APPState> GetBleName2()
        {
            try
            {
                var (state, Responscmd) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_BleName_Get, new byte[] { }, 2000);
                if (state != APPState.APPState_OK)
                {
                    return state;
                }
                if (Responscmd == null)
                {
                    return APPState.APPState_ERROR;
                }
                //对回调数据解析并保存
                if (Responscmd.DataLenght == 0)
                {
                    return APPState.APPState_ERROR;
                }
                parameters.BleName = Utils.ByteArrayToString(Responscmd.Data);
                _devModel.Name = parameters.BleName;
                return APPState.APPState_OK;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
        }

        /// <summary>
        /// 设置蓝牙名称
        /// </summary>
        public async Task<APPState> SetBleName()
        {
            try
            {
                await StopHeart();
                // The name is packed by Utils.PackStr with 20 as the size argument.
                var data = Utils.PackStr(parameters.BleName, 20);
                (APPState state, FrameEntity frameEntity) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_BleName_Set, data, 2000);
                return state;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        public async Task<APPState> SetMode()
        {
            try
            {
                await StopHeart();
                // Two bytes, measurement then work mode, sent separately rather than as the packed
                // ParametersEL15.Mode byte.
                var data = new byte[] { parameters.SetMeasurement,parameters.SetWorkMode};
                (APPState state, FrameEntity frameEntity) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_Mode_Set, data, 2000);
                return state;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        public async Task<APPState> SetMeasurementPar()
        {
            try
            {
                await StopHeart();
               // BitConverter.GetBytes gives the float's 4 bytes in machine byte order.
               var data = BitConverter.GetBytes(parameters.MeasurementPar);
                (APPState state, FrameEntity frameEntity) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_MeasurementPar_Set, data, 2000);
                return state;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        public async Task<APPState> SetBatteryDischargeCurrent()
        {
            try
            {
                await StopHeart();
                // Serialized the same way as MeasurementPar, as 4 float bytes.
                var data = BitConverter.GetBytes(parameters.BatteryDischargeCurrent);
                (APPState state, FrameEntity frameEntity) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_BatteryDischarge_Set, data, 2000);
                return state;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        public async Task<APPState> GetDischargeCurrent()
        {
            try
            {
                await StopHeart();
                var (state, Responscmd) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_DischargeCurrent_Get, new byte[] { }, 2000);
                if (state != APPState.APPState_OK)
                {
                    return state;
                }
                if (Responscmd == null)
                {
                    return APPState.APPState_ERROR;
                }
                //对回调数据解析并保存
                if (Responscmd.DataLenght<4)
                {
                    return APPState.APPState_ERROR;
                }
                // At least 4 bytes are required; the float is read from offset 0, and any extra
                // bytes are ignored.
                parameters.BatteryDischargeCurrent = BitConverter.ToSingle(Responscmd.Data, 0);
                return APPState.APPState_OK;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        public async Task<APPState> SetLockClear()
        {
            try
            {
                await StopHeart();
                // Three-byte payload in the order lock screen, clear, switch.
                var data = new byte[] { parameters.SetLockScreen, parameters.SetClear, parameters.SetSwitch };
                (APPState state, FrameEntity frameEntity) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_LockClear_Set, data, 2000);
                return state;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                ContinueHeart();
            }
        }

        #region 实时命令及心跳包

        /// <summary>
        /// Unpacks bytes 0-6 as single-byte states, a float at 7 and one at 11, and three 4-byte
        /// groups at 15, 19 and 23, so a full frame is 27 bytes. Data shorter than 15 bytes throws
        /// in the reads and is reported as APPState_ERROR.
        /// </summary>
        public async Task<APPState> GetRealTimeData()
        {

            try
            {
                var (state, Responscmd) = await cmd.SendCMDWaitResultWithFrame(_devModel.DevConnIndex, EL15CMD.Function_Real_Get, new byte[] { }, 2000);
                // A missing or foreign frame returns before ExecutionRes, so it does not count
                // toward _heartErr.
                if (Responscmd == null || Responscmd.DevIndex != _devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }
                // Called without awaiting: its code runs at once up to its first await, and the
                // rest finishes after this method has moved on.
                ExecutionRes(state);
                if (state != APPState.APPState_OK)
                {
                    return state;
                }
                //数据加载
                var data = Responscmd.Data;
                parameters.AlarmInterface = data[0];
                parameters.TimerSwitch = data[1];
                parameters.LockFlag = data[2];
                parameters.OutSwitch = data[3];
                parameters.WindSpeed = data[4];
                parameters.WorkMode = data[5];
                parameters.MeasurementMode = data[6];
                // Voltage and Current come from these floats, and RecData later receives a new
                // two-item list of them, voltage first, for every parsed frame.
                parameters.Voltage = BitConverter.ToSingle(data, 7);
                parameters.Current = BitConverter.ToSingle(data, 11);
                parameters.ViceValue1 = Utils.GetSubArray(data, 15, 4);
                parameters.ViceValue2 = Utils.GetSubArray(data, 19, 4);
                parameters.ViceValue3 = Utils.GetSubArray(data, 23, 4);
                //主数据的发送
                RecData?.Invoke(new List<float> { parameters.Voltage, parameters.Current });


                return APPState.APPState_OK;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
            finally
            {
                // Calls ContinueHeart on the shared cmd object, not this class's own method, so
                // heartFlag here is left as it was. It runs on every exit path.
                cmd.ContinueHeart();
            }

        }

        /// <summary>
        /// Same counting rules as in the DM40 manager: a send error drops the link at once, more
        /// than 10 consecutive failures drop it too, and a success resets the count and calls
        /// OnConHeart only if the count had passed 10.
        /// </summary>
        private async void ExecutionRes(APPState res)
        {
            if (res != APPState.APPState_OK)
            {
                if (res == APPState.APPState_BLE_Send_Err)
                {
                    if (parameters.bleConn == true)
                    {
                            await OnDisHeart();
                    }
                    parameters.bleConn = false;
                    _devModel.State = false;
                    // An empty name makes StartHeartbeat refetch it once the link is up again.
                    parameters.BleName = string.Empty;
                    _heartErr++;
                }
                else
                {
                    _heartErr++;
                }
                if (_heartErr > 10)
                {
                    if (parameters.bleConn == true)
                    {
                            await OnDisHeart();
                    }
                    parameters.bleConn = false;
                    _devModel.State = false;
                    parameters.BleName = string.Empty;
                }
            }
            else
            {
                //重新连接就做一次	连接处理
                if (_heartErr > 10)
                {
                    await OnConHeart();
                }
                _heartErr = 0;
                parameters.bleConn = true;
                _devModel.State = true;
            }
        }
        /// <summary>
        /// Runs until Destroy. It polls, refetches the name when it is empty and the link is up,
        /// and otherwise waits 300 before the next pass.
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
                    // Set before the poll so a concurrent StopHeart waits for it.
                    taskFlag = true;
                    var res = await GetRealTimeData();
                    if (parameters.BleName == string.Empty && parameters.bleConn == true)
                    {
                        await GetBleName2();
                        taskFlag = false;
                    }
                    else
                    {
                        taskFlag = false;
                        await Task.Delay(300);
                        await Task.Yield();
                    }
                }
            }
        }

        /// <summary>
        /// Private here, so only this class's commands can pause the loop. It waits at least one 10
        /// step, then until taskFlag clears, and always returns true.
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
        #endregion
        /// <summary>
        /// The loop stops at its next check; a poll in progress finishes first.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            DestroyFlag = true;
        }

    }
}
