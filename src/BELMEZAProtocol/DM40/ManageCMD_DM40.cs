/*
 * Drives a DM40 device over a shared command channel. Each Set or Get method builds a small byte
 * payload from ParametersDM40, sends it through cmd.SendCMDWaitResultWithFrame addressed by
 * devModel.DevConnIndex, and returns the APPState of the reply. A background loop (StartHeartbeat
 * or StartHeartbeat2) repeatedly calls GetRealTimeData, which unpacks the reply frame into
 * parameters, raises RecData and the change callbacks, and tracks link health through
 * ExecutionRes. User commands pause that loop with StopHeart, which waits for any poll in progress
 * to finish, and resume it with ContinueHeart. devModel must be assigned before any command, since
 * every send reads its DevConnIndex.
 */
using TELTAFEN.BELMEZAUtils;
using DorleDor.BELMEZAProtocol;
using DorleDor.BELMEZAUtils;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.ProtocolConst;

namespace TELTAFEN.BELMEZAProtocol.DM40
{
    public class ManageCMD_DM40 : ManageDevCMD
    {
        //关闭所有的任务（定制化）
        private bool DestroyFlag = false;

        /// <summary>
        /// Created in the constructor and exposed through Parameters. It carries both the values
        /// the Set methods send and the latest values GetRealTimeData unpacks.
        /// </summary>
        private ParametersDM40 parameters;

        /// <summary>
        /// 心跳异常计数器
        /// </summary>
        private int _heartErr = 0;

        /// <summary>
        /// 临时取消心跳异常包的控制暂时性
        /// </summary>
        private CancellationToken _cts = new CancellationToken();

        /// <summary>
        /// True while a command has paused polling; the heartbeat loops then only sleep 200 at a
        /// time instead of polling.
        /// </summary>
        private bool heartFlag = false;

        /// <summary>
        /// True while a heartbeat pass is polling; StopHeart waits on it so that a command waits
        /// for that pass to finish.
        /// </summary>
        private bool taskFlag = false;



        private DevModel _devModel;

        /// <summary>
        /// Supplies DevConnIndex for every send and receives Name and State updates. It must be
        /// assigned before any command or heartbeat runs.
        /// </summary>
        public DevModel devModel { get { return _devModel; } set { _devModel = value; } }

        /// <summary>
        /// 这里只需要前台的控件需要更新的信息，像是连接状态，电池电量等信息目前使用Neb的通知获取通知自动更新。
        /// 后台这里只需要将接收到的信息定向发送到前台就行
        /// 前台要保留一个变量用来存储最新的值
        /// </summary>
        public event Action<float> RecData;


        //自动切换挡位
        public Action GearChange;

        //口出点进行切换
        public Action DecLenChange;

        public Action MainUnitFlagChange;


        /// <summary>
        /// Clears GarFlag only when a handler is attached. With none, GarFlag stays true, and
        /// GetRealTimeData keeps it latched because it recomputes the flag only while it is false.
        /// </summary>
        private void OnGearChange()
        {
            if (GearChange != null)
            {
                parameters.GarFlag = false;
            }

            GearChange?.Invoke();
        }

        /// <summary>
        /// Same latch rule as OnGearChange, applied to DecLenFlag.
        /// </summary>
        private void OnDecLenChange()
        {
            if (DecLenChange != null)
            {
                parameters.DecLenFlag = false;
            }

            DecLenChange?.Invoke();
        }

        /// <summary>
        /// Same latch rule as OnGearChange, applied to MainUnitFlag.
        /// </summary>
        private void OnMainUnitFlagChange()
        {
            if (MainUnitFlagChange != null)
            {
                parameters.MainUnitFlag = false;
            }

            MainUnitFlagChange?.Invoke();
        }



        public ParametersDM40 Parameters { get => parameters; }

        /// <summary>
        /// devModel is not set here, so the owner has to assign it after construction.
        /// </summary>
        public ManageCMD_DM40(ManageCMD cmd) : base(cmd)
        {
            //字段赋值
            this.cmd = cmd;
            parameters = new ParametersDM40();
            _cts = new CancellationToken();
        }
        /// <summary>
        /// 设置自动量程
        /// </summary>
        /// <returns></returns>
        public async Task<APPState> SetAuto()
        {
            // Pausing first keeps this send from overlapping a heartbeat poll. The payload is the
            // single byte parameters.Auto, and only the state half of the returned pair is kept.
            await StopHeart();
            var data = new byte[]
           {
                 parameters.Auto,
           };
            var state = (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_Auto, data, 1000)).Item1;
            ContinueHeart();
            return state;
        }
        /// <summary>
        /// 设置hold
        /// </summary>
        /// <returns></returns>
        public async Task<APPState> SetHOLD()
        {
            await StopHeart();
            var data = new byte[]
             {
                 parameters.SetHoldValue,
             };
            var state = (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_HOLD, data, 1000)).Item1;
            ContinueHeart();
            return state;
        }

        /// <summary>
        /// 设置rel
        /// </summary>
        /// <returns></returns>
        public async Task<APPState> SetRel()
        {
            await StopHeart();
            var data = new byte[]
            {
                 parameters.SetRelValue,
             };
            var state = (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_REL, data, 1000)).Item1;
            ContinueHeart();
            return state;
        }

        /// <summary>
        /// R档的实现
        /// </summary>
        /// <returns></returns>
        public async Task<APPState> SetGear()
        {
            await StopHeart();
            // Three-byte payload in the order gear value, range, mode.
            var data = new byte[]
           {
                 parameters.SetGearValue,
                 parameters.SetGearRange,
                 parameters.SetGearMode
           };
            // Polling resumes only after the immediate GetRealTimeData read, so the new gear state
            // and any GearChange callback come from that read.
            var state = (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_Gear, data, 1000)).Item1;
            //模式的时候直接获取一次数据
            await GetRealTimeData();
            ContinueHeart();
            return state;
        }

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
                // The finally block resumes polling on every exit, including the early returns and
                // the caught exception.
                await StopHeart();
                var (state, data) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_BleName_Get, new byte[] { }, 2000);

                // A non-OK state is passed through unchanged; an OK state with no frame also
                // returns that OK state, with no name stored.
                if (state != APPState.APPState_OK || data == null)
                {
                    return state;
                }
                //对回调数据解析并保存
                if (data.DataLenght == 0)
                {
                    // An empty payload counts as an error and leaves BleName and devModel.Name
                    // unchanged.
                    return APPState.APPState_ERROR;
                }
                // The decoded name is copied into devModel too, so the device model's name follows
                // the device.
                parameters.BleName = Utils.ByteArrayToString(data.Data);
                devModel.Name = parameters.BleName;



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
        /// Same request and parsing as GetBleName, but without StopHeart and ContinueHeart. The
        /// heartbeat loop calls it while taskFlag is still true, and StopHeart would then wait on a
        /// flag that only that loop clears.
        /// </summary>
        public async Task<APPState> GetBleName2()
        {
            try
            {

                var (state, data) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_BleName_Get, new byte[] { }, 2000);

                if (state != APPState.APPState_OK || data == null)
                {
                    return state;
                }

                if (data.DataLenght == 0)
                {
                    return APPState.APPState_ERROR;
                }
                parameters.BleName = Utils.ByteArrayToString(data.Data);
                devModel.Name = parameters.BleName;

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
            await StopHeart();
            // The name is packed by Utils.PackStr with 20 as the size argument before sending.
            var data = Utils.PackStr(parameters.BleName, 20);
            var state = (await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_BleName_Set, data, 1000)).Item1;
            ContinueHeart();
            return state;
        }

        #region 实时命令及心跳包

        /// <summary>
        /// Polls once and unpacks a frame of at least 26 bytes: 0-2 gear; 3-7 battery, charge, rel,
        /// lock and hold; 8-15 two secondary groups of mode, unit, power and sign; 16-19 the same
        /// four for the main value; then three UInt16 values at offsets 20, 22 and 24. A shorter
        /// frame throws on indexing and is caught as APPState_ERROR.
        /// </summary>
        public async Task<APPState> GetRealTimeData()
        {
            try
            {
                var (res, frame) = await cmd.SendCMDWaitResultWithFrame(devModel.DevConnIndex, DM40CMD.Function_Real_Get, new byte[] { }, 1000);
                // A missing frame, or one for another device index, returns before ExecutionRes,
                // so such replies do not count toward _heartErr.
                if (frame == null || frame.DevIndex != devModel.DevConnIndex)
                {
                    return APPState.APPState_ERROR;
                }

                // Link health is updated before the state check, so failed polls still count
                // toward the disconnect threshold.
                await ExecutionRes(res);
                if (res != APPState.APPState_OK)
                {
                    return res;
                }
                //数据加载

                //切换量程
                if (!parameters.GarFlag)
                {
                    // Compares against the previous frame's stored gear bytes. Example: stored
                    // GearValue 2 and frame byte 0 equal to 3 set the flag, which then stays set
                    // until OnGearChange clears it.
                    parameters.GarFlag = parameters.GearValue != frame.Data[0] ||
                    parameters.GearRange != frame.Data[1] ||
                    parameters.GearMode != frame.Data[2];
                }

                parameters.GearValue = frame.Data[0];
                parameters.GearRange = frame.Data[1];
                parameters.GearMode = frame.Data[2];
                // Rgearmode keeps the last mode seen in gear 2, so it survives later switches to
                // other gears.
                if (parameters.GearValue == 2)//r档时记录当前的模式
                {
                    parameters.Rgearmode = parameters.GearMode;
                }


                parameters.DevBattery = frame.Data[3];
                parameters.DevCharge = frame.Data[4];
                parameters.Rel = frame.Data[5];
                parameters.DevLock = frame.Data[6];
                parameters.Hold = frame.Data[7];

                parameters.SecValueMode1 = frame.Data[8];
                parameters.SecValueUnit1 = frame.Data[9];
                parameters.SecValuePower1 = frame.Data[10];
                parameters.SecValueSign1 = frame.Data[11];

                parameters.SecValueMode2 = frame.Data[12];
                parameters.SecValueUnit2 = frame.Data[13];
                parameters.SecValuePower2 = frame.Data[14];
                parameters.SecValueSign2 = frame.Data[15];

                //小数点或P或量纲变化
                if (!parameters.MainUnitFlag)
                {
                    //量纲信息
                    parameters.MainUnitFlag = parameters.MainValueMode != frame.Data[16];
                }
                // Each later test runs only while no earlier one has set MainUnitFlag. DecLenFlag
                // is reassigned rather than OR-ed, so it can return to false. Example: mode and
                // unit unchanged and power going from 2 to 1 leaves MainUnitFlag false, sets
                // DecLenFlag, and fires only OnDecLenChange. If the mode also changed, DecLenFlag
                // is not re-evaluated.
                if (!parameters.MainUnitFlag)
                {
                    //P
                    parameters.MainUnitFlag = parameters.MainValueUnit != frame.Data[17];
                }
                if (!parameters.MainUnitFlag)
                {
                    //点的移动
                    parameters.DecLenFlag = parameters.MainValuePower != frame.Data[18];
                }

                // Stored values are overwritten only after the comparisons above, which need the
                // previous frame's bytes.
                parameters.MainValueMode = frame.Data[16];
                parameters.MainValueUnit = frame.Data[17];
                parameters.MainValuePower = frame.Data[18];
                parameters.MainValueSign = frame.Data[19];

                // BitConverter reads in the machine's byte order; on little-endian hosts byte 20
                // is the low byte.
                parameters.SecValue1 = BitConverter.ToUInt16(frame.Data, 20);
                parameters.SecValue2 = BitConverter.ToUInt16(frame.Data, 22);
                parameters.MainValue = BitConverter.ToUInt16(frame.Data, 24);
                // RecData is skipped when the main reading is 0xFFFF, but the change callbacks
                // below still run.
                if (parameters.MainValue != 0xFFFF)
                {
                    //主数据的发送
                    RecData?.Invoke(parameters.MainValueR);
                }
                // Callbacks run after every field is stored, in the order decimal, unit, gear, so
                // handlers see the complete new frame.
                if (parameters.DecLenFlag)
                {
                    OnDecLenChange();
                }
                if (parameters.MainUnitFlag)
                {
                    OnMainUnitFlagChange();
                }
                if (parameters.GarFlag)
                {
                    OnGearChange();
                }




                return res;
            }
            catch (Exception ex)
            {
                return APPState.APPState_ERROR;
            }
        }

        /// <summary>
        /// Counts consecutive failures in _heartErr. A send error marks the link down at once and
        /// calls OnDisHeart if the link was up; any other failure only adds to the count. Once the
        /// count passes 10 (the 11th failure in a row), the link is marked down as well. A success
        /// calls OnConHeart only if the count had passed 10, then resets the count and marks the
        /// link up.
        /// </summary>
        public async Task ExecutionRes(APPState res)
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
                    devModel.State = false;
                    // Clearing the name makes the heartbeat loop fetch it again once the link is
                    // back.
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
                    devModel.State = false;
                    parameters.BleName = string.Empty;
                }
            }
            else
            {
                //重新连接就做一次	连接处理
                if (_heartErr > 10)
                {
                    // A recovery after 10 or fewer failures resets the state without calling
                    // OnConHeart.
                    await OnConHeart();
                }
                _heartErr = 0;
                parameters.bleConn = true;
                devModel.State = true;
            }
        }
        /// <summary>
        /// Runs until Destroy. Each pass either sleeps while paused or polls once; after a poll it
        /// fetches the BLE name if the name is empty and the link is up, and it skips the 100 idle
        /// wait in that case.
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
                    // Set before the poll so that a StopHeart issued during it waits for the poll
                    // to finish.
                    taskFlag = true;
                    await GetRealTimeData();
                    if (parameters.BleName == string.Empty && parameters.bleConn == true)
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
        }

        /// <summary>
        /// Identical to StartHeartbeat except that the idle wait after a poll is 300 instead of
        /// 100.
        /// </summary>
        public async Task StartHeartbeat2()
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
        /// Waits at least one 10 step, then keeps checking every 10 until no heartbeat pass is
        /// running. It returns true in every case and has no time limit.
        /// </summary>
        public async Task<bool> StopHeart()
        {
            heartFlag = true;
            do
            {
                await Task.Delay(10);
            }
            while (taskFlag);
            return true;

        }

        /// <summary>
        /// Lets the next heartbeat pass poll again; it does not wait for that pass.
        /// </summary>
        public void ContinueHeart()
        {
            heartFlag = false;
        }
        #endregion
        /// <summary>
        /// The flag only ends the heartbeat loop at its next check, so a poll already running
        /// completes first.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            DestroyFlag = true;
        }
    }
}
